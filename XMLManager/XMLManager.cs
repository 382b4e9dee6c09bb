/*
 * Builds XML elements that record sensor readings, GPS fixes, timing pulses and sensor
 * configuration. The usual sequence is to create a document with CreateXMLDocument, call the
 * static builders with that document, and append each returned element to the tree yourself,
 * because the builders create elements but never insert them. Floating-point values and the GPS
 * date use the invariant culture, so the output does not change with the machine's locale. Byte,
 * ushort, bool and enum values use their default ToString. The instance field set through
 * SetCurrentDocument is never read by the static builders, which each take the target document as
 * a parameter.
 */
using System;
using System.Globalization;
using System.Xml;
using Constants;

namespace XMLManager
{
    public class XmlManager
    {
        /// <summary>
        /// Holds the document passed to SetCurrentDocument; none of the static builders below read
        /// it.
        /// </summary>
        XmlDocument doc;
        
        public XmlManager()
        {
        }

        /// <summary>
        /// Stores the reference as given, with no copy and no null check.
        /// </summary>
        public void SetCurrentDocument(XmlDocument doc)
        {
            this.doc = doc;
        }

        /// <summary>
        /// Each call returns a new, independent document whose root is an empty &lt;data&gt;
        /// element, ready to receive the elements the builders return.
        /// </summary>
        public static XmlDocument CreateXMLDocument()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<data></data>");
            return doc;
        }

        /// <summary>
        /// Returns an &lt;Accel&gt; element with attributes ID, TimeStamp, ACCX, ACCY and ACCZ, in
        /// that order. The element belongs to doc but is not attached to it. Appending it to a
        /// different XmlDocument throws, so pass the same document you will insert into.
        /// </summary>
        public static XmlElement AddAccelData(byte id, double timeStamp, double accX, double accY, double accZ, XmlDocument doc)
        {
            XmlElement node = doc.CreateElement("Accel");
            XmlAttribute attr;

            attr = doc.CreateAttribute("ID");
            // A byte's default ToString gives plain digits (0 to 255), so no culture is passed
            // here.
            attr.Value = id.ToString();
            node.Attributes.Append(attr);
            
            attr = doc.CreateAttribute("TimeStamp");
            // Invariant formatting keeps a period as the decimal separator. For example, 12.75 is
            // written as "12.75", not "12,75" as it would be under a comma-decimal locale.
            attr.Value = timeStamp.ToString(CultureInfo.InvariantCulture);
            node.Attributes.Append(attr);

            attr = doc.CreateAttribute("ACCX");
            attr.Value = accX.ToString(CultureInfo.InvariantCulture);
            node.Attributes.Append(attr);

            attr = doc.CreateAttribute("ACCY");
            attr.Value = accY.ToString(CultureInfo.InvariantCulture);
            node.Attributes.Append(attr);

            attr = doc.CreateAttribute("ACCZ");
            attr.Value = accZ.ToString(CultureInfo.InvariantCulture);
            node.Attributes.Append(attr);

            return node;
        }

        /// <summary>
        /// Same layout as AddAccelData, but the element is &lt;Gyro&gt; and the axis attributes are
        /// GYRX, GYRY and GYRZ. Keep these names in step with whatever parses the file.
        /// </summary>
        public static XmlElement AddGyroData(byte id, double timeStamp, double gyrX, double gyrY, double gyrZ, XmlDocument doc)
        {
            XmlElement node = doc.CreateElement("Gyro");
            XmlAttribute attr;

            attr = doc.CreateAttribute("ID");
            attr.Value = id.ToString();
            node.Attributes.Append(attr);

            attr = doc.CreateAttribute("TimeStamp");
            attr.Value = timeStamp.ToString(CultureInfo.InvariantCulture);
            node.Attributes.Append(attr);

            attr = doc.CreateAttribute("GYRX");
            attr.Value = gyrX.ToString(CultureInfo.InvariantCulture);
            node.Attributes.Append(attr);

            attr = doc.CreateAttribute("GYRY");
            attr.Value = gyrY.ToString(CultureInfo.InvariantCulture);
            node.Attributes.Append(attr);

            attr = doc.CreateAttribute("GYRZ");
            attr.Value = gyrZ.ToString(CultureInfo.InvariantCulture);
            node.Attributes.Append(attr);

            return node;
        }

        /// <summary>
        /// Same layout as AddAccelData, but the element is &lt;Mag&gt; and the axis attributes are
        /// MAGX, MAGY and MAGZ.
        /// </summary>
        public static XmlElement AddMagData(byte id, double timeStamp, double magX, double magY, double magZ, XmlDocument doc)
        {
            XmlElement node = doc.CreateElement("Mag");
            XmlAttribute attr;

            attr = doc.CreateAttribute("ID");
            attr.Value = id.ToString();
            node.Attributes.Append(attr);

            attr = doc.CreateAttribute("TimeStamp");
            attr.Value = timeStamp.ToString(CultureInfo.InvariantCulture);
            node.Attributes.Append(attr);

            attr = doc.CreateAttribute("MAGX");
            attr.Value = magX.ToString(CultureInfo.InvariantCulture);
            node.Attributes.Append(attr);

            attr = doc.CreateAttribute("MAGY");
            attr.Value = magY.ToString(CultureInfo.InvariantCulture);
            node.Attributes.Append(attr);

            attr = doc.CreateAttribute("MAGZ");
            attr.Value = magZ.ToString(CultureInfo.InvariantCulture);
            node.Attributes.Append(attr);

            return node;
        }

        /// <summary>
        /// Single-value reading: a &lt;Pressure&gt; element with ID, TimeStamp and PRESS. The value
        /// is written as given, with no conversion.
        /// </summary>
        public static XmlElement AddPressureData(byte id, double timeStamp, double pressure, XmlDocument doc)
        {
            XmlElement node = doc.CreateElement("Pressure");
            XmlAttribute attr;

            attr = doc.CreateAttribute("ID");
            attr.Value = id.ToString();
            node.Attributes.Append(attr);

            attr = doc.CreateAttribute("TimeStamp");
            attr.Value = timeStamp.ToString(CultureInfo.InvariantCulture);
            node.Attributes.Append(attr);

            attr = doc.CreateAttribute("PRESS");
            attr.Value = pressure.ToString(CultureInfo.InvariantCulture);
            node.Attributes.Append(attr);

            return node;
        }

        /// <summary>
        /// Single-value reading: a &lt;Temperature&gt; element with ID, TimeStamp and TEMP.
        /// </summary>
        public static XmlElement AddTemperatureData(byte id, double timeStamp, double temperature, XmlDocument doc)
        {
            XmlElement node = doc.CreateElement("Temperature");
            XmlAttribute attr;

            attr = doc.CreateAttribute("ID");
            attr.Value = id.ToString();
            node.Attributes.Append(attr);

            attr = doc.CreateAttribute("TimeStamp");
            attr.Value = timeStamp.ToString(CultureInfo.InvariantCulture);
            node.Attributes.Append(attr);

            attr = doc.CreateAttribute("TEMP");
            attr.Value = temperature.ToString(CultureInfo.InvariantCulture);
            node.Attributes.Append(attr);

            return node;
        }

        /// <summary>
        /// Two-channel reading: a &lt;Light&gt; element with ID, TimeStamp, CH0 and CH1.
        /// </summary>
        public static XmlElement AddLightData(byte id, double timeStamp, double ch0, double ch1, XmlDocument doc)
        {
            XmlElement node = doc.CreateElement("Light");
            XmlAttribute attr;

            attr = doc.CreateAttribute("ID");
            attr.Value = id.ToString();
            node.Attributes.Append(attr);

            attr = doc.CreateAttribute("TimeStamp");
            attr.Value = timeStamp.ToString(CultureInfo.InvariantCulture);
            node.Attributes.Append(attr);

            attr = doc.CreateAttribute("CH0");
            attr.Value = ch0.ToString(CultureInfo.InvariantCulture);
            node.Attributes.Append(attr);

            attr = doc.CreateAttribute("CH1");
            attr.Value = ch1.ToString(CultureInfo.InvariantCulture);
            node.Attributes.Append(attr);

            return node;
        }

        /// <summary>
        /// Unlike the sensor builders, the &lt;GPS&gt; element carries no ID or TimeStamp
        /// attribute. Its time comes only from DateOfFix.
        /// </summary>
        public static XmlElement AddGPSData(DateTime dateOfFix, bool isFix, byte fixQuality, double latitude, char latDirection, 
                    double longitude, char longDirection, Double speed, Double angle, Double altitude, byte satellites, byte antenna,  XmlDocument doc)
        {
            XmlElement node = doc.CreateElement("GPS");
            XmlAttribute attr;

            attr = doc.CreateAttribute("DateOfFix");
            // The invariant culture's default DateTime pattern is MM/dd/yyyy HH:mm:ss. It writes
            // no time-zone or DateTime.Kind information.
            attr.Value = dateOfFix.ToString(CultureInfo.InvariantCulture);
            node.Attributes.Append(attr);

            attr = doc.CreateAttribute("Fix");
            // Boolean.ToString yields "True" or "False" with a capital letter, not the lowercase
            // form used by XML Schema.
            attr.Value = isFix.ToString();
            node.Attributes.Append(attr);

            attr = doc.CreateAttribute("FixQuality");
            attr.Value = fixQuality.ToString();
            node.Attributes.Append(attr);

            attr = doc.CreateAttribute("Latitude");
            // The hemisphere character is appended with no separator. For example, 12.5 with 'S'
            // becomes "12.5S", and a negative value with 'S' would become "-12.5S". A reader must
            // split off the final character before parsing the number.
            attr.Value = latitude.ToString(CultureInfo.InvariantCulture) + latDirection.ToString();
            node.Attributes.Append(attr);

            attr = doc.CreateAttribute("Longitude");
            // Built the same way as Latitude: for example, 3.25 with 'E' becomes "3.25E".
            attr.Value = longitude.ToString(CultureInfo.InvariantCulture) + longDirection.ToString();
            node.Attributes.Append(attr);

            attr = doc.CreateAttribute("Speed");
            attr.Value = speed.ToString(CultureInfo.InvariantCulture);
            node.Attributes.Append(attr);

            attr = doc.CreateAttribute("Angle");
            attr.Value = angle.ToString(CultureInfo.InvariantCulture);
            node.Attributes.Append(attr);

            attr = doc.CreateAttribute("Altitude");
            attr.Value = altitude.ToString(CultureInfo.InvariantCulture);
            node.Attributes.Append(attr);

            attr = doc.CreateAttribute("Satellites");
            attr.Value = satellites.ToString();
            node.Attributes.Append(attr);

            attr = doc.CreateAttribute("Antenna");
            attr.Value = antenna.ToString();
            node.Attributes.Append(attr);

            return node;

        }

        /// <summary>
        /// Writes a &lt;GPS_PPS&gt; element holding only TimeStampNS. Large nanosecond counts can
        /// switch to exponent notation, e.g. 1.5E+15, so readers should parse the value as a
        /// double.
        /// </summary>
        public static XmlElement AddGPSPPS(double gpsPPSns, XmlDocument doc)
        {
            XmlElement node = doc.CreateElement("GPS_PPS");
            XmlAttribute attr;

            attr = doc.CreateAttribute("TimeStampNS");
            attr.Value = gpsPPSns.ToString(CultureInfo.InvariantCulture);
            node.Attributes.Append(attr);


            return node;
        }

        /// <summary>
        /// Uses the same attribute name, TimeStampNS, as AddGPSPPS. Only the element name
        /// PACKET_TIMESTAMP tells the two apart.
        /// </summary>
        public static XmlElement AddPacketInstant(double PPSns, XmlDocument doc)
        {
            XmlElement node = doc.CreateElement("PACKET_TIMESTAMP");
            XmlAttribute attr;

            attr = doc.CreateAttribute("TimeStampNS");
            attr.Value = PPSns.ToString(CultureInfo.InvariantCulture);
            node.Attributes.Append(attr);

            return node;
        }


        /// <summary>
        /// Builds a &lt;CONFIG&gt; element. Unlike the reading builders, it writes Type before ID.
        /// </summary>
        public static XmlElement AddSensorConfigInfo(byte id, SensorType type, byte range, byte resolution, ushort freq, XmlDocument doc)
        {
            XmlElement node = doc.CreateElement("CONFIG");
            XmlAttribute attr;

            attr = doc.CreateAttribute("Type");
            // An enum's ToString gives the member name, or the number if the value matches no
            // named member. Renaming a SensorType member therefore changes the stored text.
            attr.Value = type.ToString();
            node.Attributes.Append(attr);

            attr = doc.CreateAttribute("ID");
            attr.Value = id.ToString();
            node.Attributes.Append(attr);

            attr = doc.CreateAttribute("Range");
            // Range, Resolution and Freq are written as raw integers, with no unit conversion or
            // range check.
            attr.Value = range.ToString();
            node.Attributes.Append(attr);

            attr = doc.CreateAttribute("Resolution");
            attr.Value = resolution.ToString();
            node.Attributes.Append(attr);

            attr = doc.CreateAttribute("Freq");
            attr.Value = freq.ToString();
            node.Attributes.Append(attr);


            return node;

        }



    }

}
