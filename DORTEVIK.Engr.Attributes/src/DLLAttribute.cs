/*
 * Marks a class as either a plugin, with a numeric ID and a command/response pair, or a driver,
 * with only a name. Which constructor is used sets Type, and all values are read-only after that.
 */
namespace DORTEVIK.Engr.Attributes
{
    public class DLLAttribute : System.Attribute
    {
        public enum DLLType { Driver, Plugin }
        public enum DLL_ID
        {
            Terminal, EBAM, ESampler,
            Automet_466A,  BAM1020, GT_526, BAM25,
            EdoMet
        }

        private int id;
        private string name;
        private string command;
        private string response;
        private DLLType type;

        /// <summary>
        /// PluginID takes an int, so a DLL_ID value must be cast to fit.
        /// </summary>
        public DLLAttribute(int PluginID, string PluginName, string ID_Command, string ID_Response)
        {
            id = PluginID;
            name = PluginName;
            command = ID_Command;
            response = ID_Response;
            type = DLLType.Plugin;
        }

        /// <summary>
        /// Drivers get ID -1 and empty command and response strings.
        /// </summary>
        public DLLAttribute(string DriverName)
        {
            id = -1;
            name = DriverName;
            command = "";
            response = "";
            type = DLLType.Driver;
        }

        public int PluginID { get { return id; } }
        public string Name { get { return name; } }
        public string ID_Command { get { return command; } }
        public string ID_Response { get { return response; } }
        public DLLType Type { get { return type; } }
    }
}
