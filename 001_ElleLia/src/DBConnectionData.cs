/*
 * Mutable record holding one server login and target database; Port stays a string and is joined
 * with Host as "host,port".
 */
namespace ElleLia 
{
    public record DBConnectionData
    {
        public string Host {get; set;}
        public string User {get; set;}
        public string Database {get; set;}
        public string Password {get; set;}
        public string Port {get; set;}

    }
}
