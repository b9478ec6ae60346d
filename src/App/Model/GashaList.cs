/*
 * Groups the pay, free and box gasha arrays that are delivered together as one list.
 */
namespace App.Model
{
    public class GashaList : ModelBase
    {
        public PayGasha[] pay_gasha;
        public FreeGasha[] free_gasha;
        public BoxGasha[] box_gasha;
    }
}
