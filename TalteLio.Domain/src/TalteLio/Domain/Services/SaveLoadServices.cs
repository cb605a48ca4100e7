namespace TalteLio.Domain.Services
{
    public static class SaveLoadServices
    {
        /// <summary>
        /// The isolated-storage file holding the saved database connections, one
        /// DbConnection.ConnectionDetails per line.
        /// </summary>
        public const string msDbConnectionFileName = "DbConnections.txt";
    }
}
