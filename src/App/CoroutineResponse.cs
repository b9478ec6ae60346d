/*
 * Carries a coroutine's result back to its caller and converts implicitly to the held value.
 */
namespace App
{
    // StartCoroutine で結果を返せないので用意
    public class CoroutineResponse<T>
    {
        // 返り値
        public T Value;
        public static implicit operator T(CoroutineResponse<T> result)
        {
            return result.Value;
        }
    }
}
