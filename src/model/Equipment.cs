/*
 * One installed equipment record of a customer, filled from a row of the installations query.
 */
using System;
using System.Data.SqlTypes;

namespace LanveVo.model
{
    public class Equipment
    {
       public string Type { get; set; }
        public string Mfg { get; set; }
        public string Model { get; set; }
        public string Notes { get; set; }
        public DateTime Install { get; set; }
        public string Serial { get; set; }
    }
}
