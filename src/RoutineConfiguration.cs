/*
 * Reads and writes a routine configuration as XML with XmlSerializer, and Deserialize returns a
 * new object instead of filling the one it is called on.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Calbedor.Cydevio.PumpControl
{
    [XmlRoot]
    public class RoutineConfiguration
    {
        #region Constructors

        public RoutineConfiguration()
        {
        }

        #endregion

        #region Public Instance Properties

        public string RoutineName { get; set; }

        /// <summary>
        /// The rows in RoutineManager order: each pump followed by its channels.
        /// </summary>
        [XmlArray("Routines")]
        public ChannelRoutineData[] Routines { get; set; }

        #endregion

        #region Public Instance Methods

        /// <summary>
        /// A null name becomes empty and surrounding spaces are trimmed. A missing or unreadable
        /// file throws, since the finally block only drops the serializer.
        /// </summary>
        public RoutineConfiguration Deserialize(string fileName)
        {
            RoutineConfiguration results = null;

            fileName = (fileName ?? String.Empty).Trim();
            XmlSerializer serializer = new XmlSerializer(typeof(RoutineConfiguration));

            try
            {
                TextReader textReader;
                using (textReader = File.OpenText(fileName))
                {
                    results = (RoutineConfiguration)serializer.Deserialize(textReader);
                }
            }
            finally
            {
                serializer = null;
            }

            return results;
        }

        /// <summary>
        /// File.CreateText replaces any existing file. The result is true only when writing
        /// finished, and a failure throws rather than returning false.
        /// </summary>
        public bool Serialize(string fileName)
        {
            bool results = false;

            fileName = (fileName ?? String.Empty).Trim();
            XmlSerializer serializer = new XmlSerializer(typeof(RoutineConfiguration));

            try
            {
                TextWriter textWriter;
                using (textWriter = File.CreateText(fileName))
                {
                    serializer.Serialize(textWriter, this);
                    textWriter.Close();
                }

                results = true;
            }
            finally
            {
                serializer = null;
            }

            return results;
        }

        #endregion
    }
}
