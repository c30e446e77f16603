/*
 * Holds one record of alias, address, port and comment as settable properties, with no checks on
 * their values.
 */
namespace MomentumViewer
{
    public class entity
    {
        public string Alias { get; set; }
        public string Address { get; set; }
        public int Port { get; set; }
        public string Comment { get; set; }
    }

}
