/*
 * Holds a board's model and BIOS version and converts that object to and from XML through
 * XmlGenerater.
 */
using System;
using System.Xml.Linq;

using Norrano.Xml;


namespace Norrano.EnvironemntControl.Mainboard
{
	public class MotherboardInfo
	{
		public string Model
		{
			get;
			set;
		}

		public string BiosVersion
		{
			get;
			set;
		}
	}

	public static class MotherboardInfoConverter
	{
		public static void ToXml(MotherboardInfo information, ref string pXmlText)
		{
			pXmlText = string.Empty;

			// A null object gives an empty string rather than an exception.
			if (information == null)
			{
				return;
			}

			try
			{
				pXmlText = XmlGenerater.ToXmlString<MotherboardInfo>(information);
			}
			catch (Exception)
			{
				throw;
			}
		}

		public static void ToObject(string xmlText, ref MotherboardInfo pInformation)
		{
			// Empty text leaves pInformation as the caller passed it; null text throws at Length,
			// and malformed XML throws from XElement.Parse.
			if (xmlText.Length == 0)
			{
				return;
			}

			try
			{
				System.Xml.Linq.XElement element = XElement.Parse(xmlText);

				pInformation = XmlGenerater.FromXElement<MotherboardInfo>(element);
			}
			catch (Exception)
			{
				throw;
			}
		}
	}
}
