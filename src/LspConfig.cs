using System.IO;
using System.Xml.Serialization;

namespace CallaFen
{
    /// <summary>
    /// The settings, read from lspcfg.xml beside the program when it exists.
    /// </summary>
    public class LspConfig
    {
        public bool ShowCtrlDot = true;
        public bool EnableNetSend;
        public bool NoDisplayOnNetSend;
        public bool ShowBackImg = true;
        public bool HideMouse;

        // The LED window.
        public string LedName = "LED1";
        public int LedLeft = 40;
        public int LedTop = 200;
        public int LedWidth = 256;
        public int LedHeight = 128;
        public bool Locked;
        public int Rotation;

        public string BgSound;
        public string Pattern;

        // The network device and the values sent to the controller.
        public string NetDevice;
        public byte TxBright = 255;
        public bool LockDisplay;
        public bool ClrDisplay;
        public bool LedRot;
        public int HubWidth = 256;
        public int HubHeight = 128;

        public static LspConfig Load(string fileName)
        {
            if (!File.Exists(fileName))
            {
                return new LspConfig();
            }
            using (FileStream fs = File.OpenRead(fileName))
            {
                return (LspConfig)new XmlSerializer(typeof(LspConfig)).Deserialize(fs);
            }
        }
    }
}
