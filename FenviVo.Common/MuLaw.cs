/*
 * Converts between 8-bit unsigned PCM and G.711 mu-law, writing into the array the caller passes,
 * up to the shorter of the two lengths. Samples are widened to 16 bits with a shift left of 8 on
 * encode and narrowed back with a shift right of 8 on decode.
 */
namespace FenviVo.Common
{
	/// <summary>
	/// G.711 mu-law between 8-bit unsigned PCM and mu-law bytes, one byte for one byte.
	/// </summary>
	public class MuLawDecoder
	{
		private const int BIAS = 0x84;

		public static void MuLawDecode(byte[] data, ref byte[] pcm)
		{
			for (int i = 0; i < data.Length && i < pcm.Length; i++)
			{
				int ulaw = ~data[i] & 0xFF;
				int sample = (((ulaw & 0x0F) << 3) + BIAS) << ((ulaw >> 4) & 0x07);
				sample -= BIAS;
				if ((ulaw & 0x80) != 0)
					sample = -sample;
				pcm[i] = (byte)((sample >> 8) + 128);
			}
		}
	}

	public class MuLawEncoder
	{
		private const int BIAS = 0x84;
		private const int CLIP = 32635;

		public static void MuLawEncode(byte[] pcm, ref byte[] data)
		{
			for (int i = 0; i < pcm.Length && i < data.Length; i++)
			{
				int sample = (pcm[i] - 128) << 8;
				int sign = (sample < 0) ? 0x80 : 0;
				if (sign != 0)
					sample = -sample;
				if (sample > CLIP)
					sample = CLIP;
				sample += BIAS;
				int exponent = 7;
				for (int mask = 0x4000; (sample & mask) == 0 && exponent > 0; mask >>= 1)
					exponent--;
				int mantissa = (sample >> (exponent + 3)) & 0x0F;
				// For example, PCM 128 gives 0 + 132, exponent 0 and mantissa 0, stored as 0xFF.
				// Decoding 0xFF returns 128.
				data[i] = (byte)~(sign | (exponent << 4) | mantissa);
			}
		}
	}
}
