using System.Net.Sockets;

/// <summary>
/// Values match the two-bit leap indicator of the NTP header.
/// </summary>
public enum _LeapIndicator
{
	/// <summary>
	/// No warning
	/// </summary>
	NoWarning = 0,
	/// <summary>
	/// Last minute of the day has 61 seconds
	/// </summary>
	LastMinute61 = 1,
	/// <summary>
	/// Last minute of the day has 59 seconds
	/// </summary>
	LastMinute59 = 2,
	/// <summary>
	/// Unknown (clock not synchronized)
	/// </summary>
	Alarm = 3
}
/// <summary>
/// Values match the three-bit mode field of the NTP header; values 6 and 7 have no name here.
/// </summary>
public enum _Mode
{
	/// <summary>
	/// Symmetric active
	/// </summary>
	SymmetricActive = 0,
	/// <summary>
	/// Symmetric passive
	/// </summary>
	SymmetricPassive = 1,
	/// <summary>
	/// Client
	/// </summary>
	Client = 2,
	/// <summary>
	/// Server
	/// </summary>
	Server = 3,
	/// <summary>
	/// Broadcast
	/// </summary>
	Broadcast = 4,
	/// <summary>
	/// Reserved for NTP control message
	/// </summary>
	Unknown = 5
}
/// <summary>
/// The header carries a full stratum byte; Reserved stands for every value of 3 and above.
/// </summary>
public enum _Stratum
{
	/// <summary>
	/// unspecified
	/// </summary>
	Unspecified = 0,
	/// <summary>
	/// primary reference
	/// </summary>
	PrimaryReference = 1,
	/// <summary>
	/// secondary reference
	/// </summary>
	SecondaryReference = 2,
	/// <summary>
	/// reserved
	/// </summary>
	Reserved = 3
}
