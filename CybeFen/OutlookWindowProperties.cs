namespace CybeFen
{
    public class OutlookWindowProperties
    {
        public OutlookWindowProperties()
        {
        }
    }
}
