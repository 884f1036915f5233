/*
 * Event argument type that carries no data; it only has an empty constructor.
 */
namespace GTFSCommon
{
    public class UpdateEventArgs
    {
        public UpdateEventArgs()
        {
        }
    }
}
