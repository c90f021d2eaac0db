/*
 * Carries the server address, credentials and database name that the database helpers pass between
 * them.
 */
namespace ElleLia
{
    public record DBConnectionData
    {
        public string Host { get; set; }
        public string User { get; set; }
        public string Database { get; set; }
        public string Password { get; set; }
        public string Port { get; set; }
    }
}
