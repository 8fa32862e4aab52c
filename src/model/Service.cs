/*
 * One history entry of a customer, filled from a row of the services query.
 */
using System;
using System.Data.SqlTypes;

namespace LanveVo.model
{
    public class Service
    {
        public string Reference { get; set; }
        public DateTime HistoryDate { get; set; }
        public string Description { get; set; }
        public string Department { get; set; }
        public int LineID { get; set; }
        public string HistoryCode { get; set; }
    }
}
