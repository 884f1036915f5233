namespace GTFSCommon.Entity.GTFSData
{
    public class Agency
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
