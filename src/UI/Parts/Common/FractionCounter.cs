/*
 * Shows a fraction as two texts. UpdateView sets both parts, Add and Sub change the numerator
 * within 0 to the denominator, and Reset sets the numerator to zero. A step that would leave that
 * range is refused with a warning, and the value stays unchanged.
 */
using UnityEngine;
using UnityEngine.UI;
using Object = System.Object;

namespace UI.Parts.Common
{
    public class FractionCounter : MonoBehaviour
    {
        [SerializeField] protected Text numText;
        [SerializeField] protected Text denomiText;
        protected int numerator;
        protected int denominator;

        // === Public methods ===
        public void UpdateView(int numerator, int denominator)
        {
            this.numerator = numerator;
            this.denominator = denominator;
            numText.text = this.numerator.ToString();
            denomiText.text = this.denominator.ToString();
        }

        public void Add(int num = 1)
        {
            // With 11 of 12, Add(2) would give 13, which exceeds 12, so it is refused and 11
            // stays. Reaching exactly the denominator is allowed.
            if ((numerator + num) > this.denominator)
            {
                Debug.LogWarningFormat("exceed, numerator = {0}, add = {1}, denominator = {2}", numerator, num, denominator);
                return;
            }

            numerator += num;
            numText.text = numerator.ToString();
        }

        public void Sub(int num = 1)
        {
            // With 2, Sub(3) would give -1, so it is refused; going down to exactly 0 is allowed.
            if ((numerator - num) < 0)
            {
                Debug.LogWarningFormat("shortage, numerator = {0}, sub = {1}, denominator = {2}", numerator, num, denominator);
                return;
            }

            numerator -= num;
            numText.text = numerator.ToString();
        }

        public void Reset()
        {
            // Only the numerator is cleared. Unity also calls a method named Reset in the editor
            // when the component is added or reset.
            numerator = 0;
            numText.text = numerator.ToString();
        }
    }
}
