namespace Ozeki
{
    /// <summary>
    /// Accepts a port number, 1 to 65535.
    /// </summary>
    public class OzValidator_Port
    {
        public bool IsValid(object value)
        {
            return int.TryParse(value?.ToString(), out var port) && port >= 1 && port <= 65535;
        }
    }
}
