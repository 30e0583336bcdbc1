/*
 * Shared enumerations, most of them stored as one byte, and IBinSerializable, the contract for
 * reading an object from a byte array.
 */
namespace FenviVo.Common
{
	/// <summary>
	/// Who sent a message; one byte on the wire.
	/// </summary>
	public enum eOriginatorType : byte
	{
		undefined	= 0,
		Server		= 1,
		Grabber		= 2
	}

	public enum eUserAccountStatus : byte
	{
		Active		= 0,
		Inactive	= 1,
		Expired		= 2,
		Disabled	= 3,
		Rejected	= 4
	}

	public enum eAuthenticationResult : byte
	{
		Successful	= 0,
		Failed		= 1
	}

	public enum eActivationType
	{
		local		= 0
	}

	public enum eTransport : byte
	{
		tcp		= 0,
		Udp		= 1,
		Http	= 2
	}

	public enum eSerializationVersion
	{
		v1		= 1
	}

	public interface IBinSerializable
	{
		int MinSerializedLength { get; }
		/// <summary>
		/// Returns the offset just past the bytes read; MotionSettings returns -1 on failure.
		/// </summary>
		int DeSerialize(eSerializationVersion version, byte[] arr, int offset);
	}
}
