using System;
using System.Text;
using no.gallavo.glink.utils;
using Xunit;

namespace GlinkA.Tests
{
	public class GCompressTests
	{
		[Fact]
		public void CompressedRunsUncompressToTheSameBytes()
		{
			byte[] data = Encoding.ASCII.GetBytes("AAAAAAAAAAAAAAAAAAAABBBBBBBBBB hello world\x10 world");
			byte[] buf = new byte[4096];
			Array.Copy(data, buf, data.Length);
			int n = new GCompress().Compress(buf, data.Length);
			Assert.True(n < data.Length);
			byte[] back = new byte[4096];
			Array.Copy(buf, back, n);
			Assert.True(new GCompress().Uncompress(back, n, data.Length));
			Assert.Equal(data, back[..data.Length]);
		}
	}
}
