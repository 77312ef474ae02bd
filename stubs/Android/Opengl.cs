// Stands in for Android.Opengl.GLES10 (only the texture-size query): the host's GPU has a fixed texture size.
namespace Android.Opengl
{
	public static class GLES10
	{
		public const int GlMaxTextureSize = 0x0D33;

		// The fixed GL_MAX_TEXTURE_SIZE of the stand-in GPU.
		public static int MaxTextureSize = 4096;

		public static void GlGetIntegerv(int pname, int[] @params, int offset)
		{
			if (pname == GlMaxTextureSize)
			{
				@params[offset] = MaxTextureSize;
			}
		}
	}
}
