using System.Collections.Generic;

namespace CybeFen
{
    public class OutlookMailItemProperties
    {
        public bool ShoudEncrypt { get; set; }

        public List<object> Windows { get; set; } = new List<object>();
    }
}
