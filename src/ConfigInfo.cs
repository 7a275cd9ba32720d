/*
 * Loads connection settings for a server, a config database, a work database, a user and a
 * password from an XML file, and hands them out as one shared instance. GetInstance reads the file
 * on its first call through Load, which deserializes it with XmlSerializer. Every later call
 * returns that same object, so edits made through the setters are seen by all callers but never
 * written back to the file.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace DrariNix
{
    [Serializable]
    public class ConfigInfo
    {
        /// <summary>
        /// Cached instance returned by GetInstance; it stays null until the first call.
        /// </summary>
        private static ConfigInfo _configInfo = null;    

        //Server Name
        private String _server;    
        //Database Name
        private String _configDatabase;

        private String _workDatabase;

        //Username
        private String _user;
        //Password
        private String _password;    

        /// <summary>
        /// Server
        /// </summary>
        public String Server
        {
            get { return _server; }
            set { _server = value; }
        }
        /// <summary>
        /// Config Database name
        /// </summary>
        public String ConfigDatabase
        {
            get { return _configDatabase; }
            set { _configDatabase = value; }
        }

        /// <summary>
        /// Work Database name
        /// </summary>
        public String WorkDatabase
        {
            get { return _workDatabase; }
            set { _workDatabase = value; }
        }

        public String User
        {
            get { return _user; }
            set { _user = value; }
        }
        /// <summary>
        /// Database Password
        /// </summary>
        public String Password
        {
            get { return _password; }
            set { _password = value; }
        }    

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor. Fields start empty and are
        /// then overwritten by matching elements in the file, so a missing element leaves its
        /// property as an empty string.
        /// </summary>
        public ConfigInfo()
        {
            _server = String.Empty;
            _configDatabase = String.Empty;
            _user = String.Empty;
            _password = String.Empty;
            _workDatabase = String.Empty;
        }

        public ConfigInfo(String server, String configDatabase, String user, String password, String workDatabase)
        {
            _server = server;
            _configDatabase = configDatabase;
            _user = user;
            _password = password;
            _workDatabase = workDatabase;
        }

        /// <summary>
        /// FileMode.Open throws if the file is absent, and a document containing a DTD is rejected
        /// instead of processed; either exception leaves this method.
        /// </summary>
        private static ConfigInfo Load()
        {
            // Location gives the path of the executable, so the config file is expected beside it.
            String filePath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

            using (Stream stream = new FileStream(filePath + @"\CYBEREL.config", FileMode.Open))
            using (XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(ConfigInfo));
                return (ConfigInfo)serializer.Deserialize(reader);
            }
        }

        public static ConfigInfo GetInstance()
        {
            if (_configInfo == null)
            {
                _configInfo = new ConfigInfo();
                // If Load throws, _configInfo keeps the empty instance set on the line above. The
                // exception reaches only the first caller, and later calls return empty settings
                // without reading the file again.
                _configInfo = Load();
            }        

            return _configInfo;
        }
    }
}
