using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using StruMIS.BIMReview.Interop.IFC;

namespace TALLENEX.Applications.StruWalker.Controls.IFC
{
    /// <summary>
    /// Base of the schema converters: turns the entity instances of one IFC file into the entities and assemblies of a
    /// model. Factors convert the file's units to mm, mm², mm³, degrees and kg.
    /// </summary>
    public abstract class IfcConverter
    {
        const string Base64Chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz_$";

        protected StruWalkerModel mModel;
        protected bool mExcludeBolts;
        protected bool mExcludeWelds;
        protected List<string> mMessages = new List<string>();
        protected double mLengthFactor = 1.0;
        protected double mAreaFactor = 1.0;
        protected double mVolumeFactor = 1.0;
        protected double mPlaneAngleFactor = 1.0;
        protected double mMassFactor = 1.0;
        protected string mRepresentationType;
        protected string mProfileDefName;

        protected IfcConverter(StruWalkerModel model, bool excludeBolts, bool excludeWelds)
        {
            mModel = model;
            mExcludeBolts = excludeBolts;
            mExcludeWelds = excludeWelds;
        }

        public abstract event ProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// Converts the file's instances; elementCount is the number of elements found that are not assemblies.
        /// </summary>
        public abstract void ConvertIfcList(List<StepEntity> entityList, ref int elementCount);

        /// <summary>
        /// The texts of the elements and relations that could not be converted.
        /// </summary>
        public List<string> Messages
        {
            get { return mMessages; }
        }

        /// <summary>
        /// Decodes the 22 characters of an IFC GlobalId (6 bits each, the first 2 bits in the first character) into
        /// the 128 bits of a Guid, in the byte order the Guid's string shows.
        /// </summary>
        protected Guid ToGuid(string ifcGlobalId)
        {
            byte[] bytes = new byte[16];
            int bitCount = -4;
            ulong bits = 0;
            int index = 0;
            foreach (char c in ifcGlobalId)
            {
                int value = Base64Chars.IndexOf(c);
                if (value < 0)
                {
                    throw new FormatException("not an IFC GlobalId: " + ifcGlobalId);
                }
                bits = (bits << 6) | (uint)value;
                bitCount += 6;
                while (bitCount >= 8 && index < 16)
                {
                    bitCount -= 8;
                    bytes[index++] = (byte)(bits >> bitCount);
                }
            }
            if (index != 16)
            {
                throw new FormatException("not an IFC GlobalId: " + ifcGlobalId);
            }
            return new Guid(
                (bytes[0] << 24) | (bytes[1] << 16) | (bytes[2] << 8) | bytes[3],
                (short)((bytes[4] << 8) | bytes[5]),
                (short)((bytes[6] << 8) | bytes[7]),
                bytes[8], bytes[9], bytes[10], bytes[11], bytes[12], bytes[13], bytes[14], bytes[15]);
        }

        /// <summary>
        /// The colour an element gets from its IFC class when the file gives it none.
        /// </summary>
        protected Color ColorByType(string ifcTypeName)
        {
            switch (ifcTypeName)
            {
                case "IfcBeam":
                case "IfcBeamStandardCase":
                    return Color.SteelBlue;
                case "IfcColumn":
                case "IfcColumnStandardCase":
                    return Color.IndianRed;
                case "IfcMember":
                case "IfcMemberStandardCase":
                    return Color.Khaki;
                case "IfcPlate":
                case "IfcPlateStandardCase":
                    return Color.LightSeaGreen;
                case "IfcMechanicalFastener":
                case "IfcFastener":
                case "IfcDiscreteAccessory":
                    return Color.Gold;
                case "IfcSlab":
                case "IfcWall":
                case "IfcWallStandardCase":
                case "IfcFooting":
                    return Color.LightGray;
                default:
                    return Color.Silver;
            }
        }
    }
}
