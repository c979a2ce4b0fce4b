using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace Ixdalin.System2SystemAdapter.S2SBusinessLogic.Data
{
    // IMPORTANT! S2SDataSystemType objects are stored in a data file. When you make changes to the data stored in S2SDataSystemType or its descendants, 
    //  you must consider backwards compatibility with old data stores, i.e. that data written by old versions shall be correctly readable by new versions.
    /// <summary>
    /// Class with static functions for loading and storing the S2S systems properties configuration file.
    /// </summary>
    [DataContract()]
    public class S2SSystemsDataFile
    {
        Dictionary<string, S2SDataSystemType> m_systemData = new Dictionary<string, S2SDataSystemType>();

        /// <summary>
        /// Gets or sets the information about individual systems' properties.
        /// Dictionary containing details of all the supported S2S systems
        /// </summary>
        [DataMember()]
        public Dictionary<string, S2SDataSystemType> Data
        {
            get { return m_systemData; }
            set { m_systemData = value; }
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="S2SSystemsDataFile"/> class.
        /// </summary>
        public S2SSystemsDataFile()
        {
        }

        /// <summary>
        /// Deserializes XML data from a file with DataContractSerializer
        /// </summary>
        /// <param name="fileName">full name of the file</param>
        /// <returns>S2SSystemsDataFile, null if file does not exist or is not readable</returns>
        public static S2SSystemsDataFile Load(string fileName)
        {
            // Each call creates its own serializer, and no state is kept between loads.
            DataContractSerializer ser = new DataContractSerializer(typeof(S2SSystemsDataFile));
            S2SSystemsDataFile returnObj = null;
            try
            {
                // A missing file throws FileNotFoundException here, which is caught below and
                // gives null.
                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                using (XmlDictionaryReader reader = XmlDictionaryReader.CreateTextReader(fs, new XmlDictionaryReaderQuotas()))
                {
                    // If reading fails, returnObj keeps its initial null.
                    returnObj = (S2SSystemsDataFile)ser.ReadObject(reader);
                }
            }
            catch (XmlException)
            {
            }
            catch (SerializationException)
            {
            }
            catch (FileNotFoundException)
            {
                // this is not an error, the file simply does not exit
            }

            // Null stands both for a missing file and for unparsable content. Only the three
            // caught exception types give null; any other exception propagates to the caller.
            return returnObj;
        }

        /// <summary>
        /// Serializes object data to a file with DataContractSerializer
        /// </summary>
        /// <param name="fileName">full name of the file</param>
        /// <returns>True on success</returns>
        public bool Store(string fileName)
        {
            bool ok = false;
            DataContractSerializer ser = new DataContractSerializer(typeof(S2SSystemsDataFile));
            // FileMode.Create truncates an existing file, so an exception during writing can leave
            // it partly written. Exceptions propagate, and the method returns true or throws,
            // never false.
            using (FileStream fs = new FileStream(fileName, FileMode.Create))
            using (XmlTextWriter writer = new XmlTextWriter(fs, null))
            {
                writer.Formatting = System.Xml.Formatting.Indented;
                ser.WriteObject(writer, this);
                writer.Flush();
                ok = true;
            }
            return ok;
        }


    }
}
