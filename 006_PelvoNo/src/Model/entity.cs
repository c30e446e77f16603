/*
 * Row shape holding an AE title with its network address, port and comment.
 */
namespace PelvoNo.Model
{
    public class entity
    {
        public string AE { get; set; }
        public string Address { get; set; }
        public int Port { get; set; }
        public string Comment { get; set; }
    }
}
