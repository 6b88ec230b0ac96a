/*
 * Callback signature that receives a prefix, an instance name and an event log manager.
 */
namespace Obrotro.UpdateServices.EventLogManagement
{
    public delegate void CreateEventLogGroupHandler(string prefix, string instanceName, IEventLogManager manager);
}
