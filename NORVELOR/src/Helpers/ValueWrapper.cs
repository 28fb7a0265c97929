namespace NORVELOR.Helpers
{
    /// <summary>
    /// Boxes a value so that it can be the result type of a Result.
    /// </summary>
    public class ValueWrapper<T>
    {
        public T Value { get; }

        public ValueWrapper(T value)
        {
            Value = value;
        }
    }
}
