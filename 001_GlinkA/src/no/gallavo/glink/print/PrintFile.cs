namespace no.gallavo.glink.print
{
	/// <summary>
	/// Print class for printing to a file.
	/// </summary>
	public class PrintFile : Print
	{
		private System.IO.StreamWriter writer;

		/// <summary>
		/// Gets the default file name. 
		/// The directory containing the print data will be created if needed.
		/// </summary>
		/// <returns>The default file name.</returns>
		private string getDefaultFileName()
		{
			string directory = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), Glink.Internal.StringTable.GetString2(1971)) + Glink.Internal.StringTable.GetString2(61604);
			if (!System.IO.Directory.Exists(directory))
			{
				System.IO.Directory.CreateDirectory(directory);
			}
			return directory + Glink.Internal.StringTable.GetString2(61613);
		}

		private string fileName;

		private bool resolveFileName()
		{
			fileName = glinkMain.config.print.fileName;
			if (fileName == null)
			{
				fileName = getDefaultFileName();
				return true;
			}

			else if (fileName.Length <= 1)
			{
				return false;
			}
			glinkMain.config.print.fileName = fileName;
			return true;
		}


		/// <summary>
		/// Gets the text encoding according to the file encoding config setting.
		/// </summary>
		/// <returns>The text encoding object.</returns>
		private System.Text.Encoding getEncoding()
		{
			int encoding = glinkMain.config.print.fileEnc;
			if (encoding != 1)
			{
				switch (encoding)
				{
					case 2:
						return System.Text.Encoding.BigEndianUnicode;
					case 3:
						return System.Text.Encoding.Unicode;
					default:
						return System.Text.Encoding.Default;
				}
			}
			return System.Text.Encoding.UTF8;
		}

		/// <summary>
		/// Start the print to a file.
		/// </summary>
		public override bool realPrintStart()
		{
			if (!resolveFileName())
			{
				return false;
			}
			try
			{
				writer = new System.IO.StreamWriter(fileName, true, getEncoding());
			}
			catch (System.Exception)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Stop the print.
		/// </summary>
		public override void realPrintStop()
		{
			lock (this)
			{
				flush();
				if (writer == null)
				{
					return;
				}
				try
				{
					writer.Flush();
					writer.Close();
				}
				catch (System.Exception)
				{
				}
				writer = null;
			}
		}

		private int position;


		/// <summary>
		/// Flush this instance.
		/// </summary>
		private void flush()
		{
			if (buffer == null || bufferLength <= 0)
			{
				return;
			}
			if (writer == null)
			{
				realPrintStart();
			}
			if (writer == null)
			{
				position = 0;
				bufferLength = 0;
				return;
			}
			try
			{
				writer.Write(buffer, 0, bufferLength);
				writer.Flush();
			}
			catch (System.Exception)
			{
			}
			position = 0;
			bufferLength = 0;
		}


		/// <summary>The print data buffer.</summary>
		private char[] buffer;

		/// <summary>
		/// Print a char.
		/// </summary>
		/// <param name = "c">The char to print</param>
		/// <param name = "a">Form feed/Line feed signal</param>
		public override bool realPrint(int c, int a)
		{
			if (buffer == null)
			{
				buffer = new char[512];
			}
			switch (c)
			{
				case 13:
					position = 0;
					return true;
				case 12:
				case 10:
					{
						flush();
						buffer[bufferLength++] = '\r';
						buffer[bufferLength++] = '\n';
						flush();
						return true;
					}

				case 8:
					if (position > 0)
					{
						position--;
					}
					return true;
				default:
					if (bufferLength >= buffer.Length)
					{
						flush();
					}
					buffer[position++] = (char)c;
					if (position > bufferLength)
					{
						bufferLength = position;
					}
					return true;
			}
		}

		/// <summary>
		/// Deletes the file in preparation for a new print session.
		/// </summary>
		public override void printClear()
		{
			if (!resolveFileName())
			{
				return;
			}
			if (fileName != null)
			{
				System.IO.File.Delete(fileName);
			}
		}

		/// <summary>
		/// Gets the file as a string.
		/// </summary>
		/// <returns>The contents of the print file.</returns>
		public override string printData()
		{
			if (fileName == null || !System.IO.File.Exists(fileName))
			{
				return string.Empty;
			}
			realPrintStop();
			return System.IO.File.ReadAllText(fileName);
		}
	}
}
