/*
 * Plain data holder pairing an integer number with a requesting physician's name; the empty
 * constructor leaves the name null.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;

namespace PelvoNo.Model
{
    public class wlrequestingphysician
    {
        public wlrequestingphysician()
        {
        }

        public int ReqNo { get; set; }
        public string RequestingPhysicianName { get; set; }
    }
}
