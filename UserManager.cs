namespace Pelbemex.GarleDor
{
    /// <summary>
    /// Access levels of the program's users. A lower value has more rights.
    /// </summary>
    public class UserManager
    {
        public enum AccessLevels
        {
            Technician = 0,
            None = 1
        }
    }
}
