/*
 * Reads pass straight to a 4096-byte BufferedStream wrapped around the given stream, so callers
 * can only read forward, in order. Length, Position, Seek, SetLength and Write all throw
 * NotSupportedException.
 */
using System;
using System.IO;

namespace CI.CISystem
{
	/// <summary>
	/// A read-only stream over the incoming artifact stream, read through a buffer, that is handed
	/// on to the build server waiting for the artifacts.
	/// </summary>
	public class BufferingStream : Stream
	{
		const int BUFFER_LENGTH = 4096;

		private readonly Stream stream;

		public BufferingStream(Stream stream)
		{
			this.stream = new BufferedStream(stream, BUFFER_LENGTH);
		}

		public override bool CanRead { get { return true; } }

		public override bool CanSeek { get { return false; } }

		public override bool CanWrite { get { return false; } }

		public override long Length { get { throw new NotSupportedException(); } }

		public override long Position
		{
			get { throw new NotSupportedException(); }
			set { throw new NotSupportedException(); }
		}

		/// <summary>
		/// May return fewer bytes than count; 0 means the source has ended, which is how a Copy
		/// loop stops.
		/// </summary>
		public override int Read(byte[] buffer, int offset, int count)
		{
			return stream.Read(buffer, offset, count);
		}

		/// <summary>
		/// Nothing is ever written, so there is nothing to flush.
		/// </summary>
		public override void Flush()
		{
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Disposing the BufferedStream also disposes the stream given to the constructor.
				stream.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
