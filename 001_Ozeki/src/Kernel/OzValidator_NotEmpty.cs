namespace Ozeki
{
    /// <summary>
    /// Accepts a form value that is not empty.
    /// </summary>
    public class OzValidator_NotEmpty
    {
        public bool IsValid(object value)
        {
            return !string.IsNullOrWhiteSpace(value?.ToString());
        }
    }
}
