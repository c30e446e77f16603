/*
 * Plain data holder pairing an integer number with a referring physician's name; the empty
 * constructor leaves the name null.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;

namespace PelvoNo.Model
{
    public class wlreferringphysician
    {
        public wlreferringphysician()
        {
        }

        public int RefNo { get; set; }
        public string ReferringPhysicianName { get; set; }
    }
}
