/*
 * Holds the settings of one dial-up phonebook entry as public fields with matching get/set pairs,
 * and does no checking of its own. CSDial.getEntryProperties fills one from native data, and
 * CSDial.createEntry and setEntryProperties read one back to build an entry. Nothing is required
 * before use: a new instance holds nulls, zero and false.
 */
using System;

namespace csdialup
{
	public class CSEntryProperties
	{
		/// <summary>
		/// These lower-case type names sit beside the upper-case set below; this class never
		/// compares deviceType against any of them and stores whatever string it is given.
		/// </summary>
		public const String Modem_TYPE = "modem";
		public const String Isdn_TYPE = "isdn";
		public const String X25_TYPE = "x25";
		public const String Vpn_TYPE = "vpn";
		public const String Pad_TYPE = "pad";

		/// <summary>
		/// Upper-case device type names, and PPPoE's mixed case, also passed to native code as
		/// written; case is kept exactly.
		/// </summary>
		public const String Generic_TYPE = "GENERIC";
		public const String Serial_TYPE = "SERIAL";
		public const String FrameRelay_TYPE = "FRAMERELAY";
		public const String Atm_TYPE = "ATM";
		public const String Sonet_TYPE = "SONET";
		public const String SW56_TYPE = "SW56";
		public const String Irda_TYPE = "IRDA";
		public const String Parallel_TYPE = "PARALLEL";
		public const String PPPoE_TYPE = "PPPoE";

		/// <summary>
		/// Strings are passed to native code as they are, so a null field reaches the native call
		/// as null.
		/// </summary>
		public String areaCode;
		public String deviceName;
		public String deviceType;
		public String ipAddress;
		public String ipaddrDns;
		public String localPhoneNumber;

		/// <summary>
		/// Sent to native code as a uint, so a negative value wraps, for example -1 becomes
		/// 4294967295.
		/// </summary>
		public int countryID;

		/// <summary>
		/// Each flag crosses to native code as the int 1 or 0. Any nonzero int read back becomes
		/// true.
		/// </summary>
		public bool useCountryAndAreaCodes;
		public bool swCompression;
		public bool specificIPAddr;
		public bool specificNameServers;
		public bool remoteDefaultGateway;

		public CSEntryProperties(){}

		public String getAreaCode(){return areaCode;}
		public String getDeviceName(){return deviceName;}
		public String getDeviceType(){return deviceType;}
		public String getIpAddress(){return ipAddress;}
		public String getIpAddressDns(){return ipaddrDns;}
		public String getLocalPhoneNumber(){return localPhoneNumber;}
		public int getCountryID(){return countryID;}
		public bool getUseCountryAndAreaCodes(){return useCountryAndAreaCodes;}
		public bool getSwCompression(){return swCompression;}
		public bool getSpecificIPAddr(){return specificIPAddr;}
		public bool getSpecificNameServers(){return specificNameServers;}
		public bool getRemoteDefaultGateway(){return remoteDefaultGateway;}

		public void setAreaCode(String areaCode){this.areaCode = areaCode;}
		public void setDeviceName(String deviceName){this.deviceName = deviceName;}
		public void setDeviceType(String deviceType){this.deviceType = deviceType;}
		public void setIpAddress(String ipAddress){this.ipAddress = ipAddress;}
		public void setIpAddressDns(String ipAddrDns){ipaddrDns = ipAddrDns;}
		public void setLocalPhoneNumber(String localPhoneNumber){this.localPhoneNumber = localPhoneNumber;}
		public void setCountryID(int countryID){this.countryID = countryID;}
		public void setUseCountryAndAreaCodes(bool useCountryAndAreaCodes){this.useCountryAndAreaCodes = useCountryAndAreaCodes;}
		public void setSwCompression(bool swCompression){this.swCompression = swCompression;}
		public void setSpecificIPAddr(bool specificIPAddr){this.specificIPAddr = specificIPAddr;}
		public void setSpecificNameServers(bool specificNameServers){this.specificNameServers = specificNameServers;}
		public void setRemoteDefaultGateway(bool remoteDefaultGateway){this.remoteDefaultGateway = remoteDefaultGateway;}

	}
}
