using System;
using System.Diagnostics;
using System.Globalization;
using System.Security.Permissions;
using System.Text;
using System.IO;
using System.Security;

namespace Tortara.Diagnostics
{
	/// <summary>
	/// Represents a <see cref="T:System.IO.TextWriter"/> in which all writes are written directly to the <see cref="M:System.Diagnostics.Debugger.Log"/> method of the class.
	/// </summary>
	/// <remarks><para>The text information is written to the this <see cref="T:System.Diagnostics.Debugger"/> with a level and catagory specification.</para></remarks>
	[HostProtection(SharedState = true)]
	public class DebuggerWriter : TextWriter
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="M:Tortara.Diagnostics.DebuggerWriter"/> class with zero level and default category.
		/// </summary>
		public DebuggerWriter()
			: this(0, Debugger.DefaultCategory)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="T:Tortara.Diagnostics.DebuggerWriter"/> class with the specified level and category.
		/// </summary>
		/// <param name="level">The logging level for logging messages written in this writer.</param>
		/// <param name="category">The category for logging messages written in this writer.</param>
		/// <remarks>See <see cref="M:System.Diagnostics.Debugger.Log"/> for more information about the <paramref name="level"/> and <paramref name="category"/> parameters.</remarks>
		public DebuggerWriter(int level, string category)
			: this(level, category, CultureInfo.CurrentCulture)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="T:Tortara.Diagnostics.DebuggerWriter"/> class with the specified level, category and format provider.
		/// </summary>
		/// <param name="level">The logging level for logging messages written in this writer.</param>
		/// <param name="category">The category for logging messages written in this writer.</param>
		/// <param name="formatProvider">An <see cref="T:System.IFormatProvider"/> object that controls formatting.</param>
		/// <remarks>
		/// <para>See <see cref="M:System.Diagnostics.Debugger.Log"/> for more information about the <paramref name="level"/> and <paramref name="category"/> parameters.</para>
		/// </remarks>
		public DebuggerWriter(int level, string category, IFormatProvider formatProvider)
			: base(formatProvider)
		{
			// Level and category are fixed at construction and passed to every Debugger.Log call.
			this.level = level;
			this.category = category;
			isOpen = true;
		}

		/// <summary>
		/// Releases the unmanaged resources used by the <see cref="T:Tortara.Diagnostics.DebuggerWriter"/> and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			// Any write after disposal throws ObjectDisposedException.
			isOpen = false;
			base.Dispose(disposing);
		}

		/// <summary>
		/// Writes a character to the <see cref ="M:System.Diagnostics.Debugger.Log"/> method.
		/// </summary>
		/// <param name="value">The character to write.</param>
		/// <exception cref="T:System.ObjectDisposedException">The <see cref="M:Tortara.Diagnostics.DebuggerWriter"/> is closed.</exception>
		public override void Write(char value)
		{
			if (!isOpen)
			{
				throw new ObjectDisposedException(null);
			}
			// Each character becomes a separate Debugger.Log call, so per-character writes are
			// costly.
			Debugger.Log(level, category, value.ToString());
		}

		/// <overloads>
		/// <summary>
		/// Writes a string to the <see cref="M:System.Diagnostics.Debugger.Log"/>
		/// method of the underlying <see cref="T:System.Diagnostics.Debugger"/>.
		/// </summary>
		/// </overloads>
		/// <summary>
		/// Writes a string to the <see cref="M:System.Diagnostics.Debugger.Log"/> method.
		/// </summary>
		/// <param name="value">The string to write.</param>
		/// <exception cref="T:System.ObjectDisposedException">The <see cref="M:Tortara.Diagnostics.DebuggerWriter"/> is closed.</exception>
		public override void Write(string value)
		{
			// The disposal check runs before the null check, so writing null to a closed writer
			// still throws.
			if (!isOpen)
			{
				throw new ObjectDisposedException(null);
			}
			// A null string is ignored rather than passed to Debugger.Log.
			if (value != null)
			{
				Debugger.Log(level, category, value);
			}
		}

		/// <summary>
		/// Writes characters from a subarray of characters to the <see cref="M:System.Diagnostics.Debugger.Log"/> method.
		/// </summary>
		/// <param name="buffer">The array to read data from.</param>
		/// <param name="index">Starting index in the buffer.</param>
		/// <param name="count">The number of characters to write.</param>
		/// <exception cref="T:System.ObjectDisposedException">The <see cref="M:Tortara.Diagnostics.DebuggerWriter"/> is closed.</exception>
		/// <exception cref="T:System.ArgumentException">The buffer length minus <paramref name="index"/> is less than <paramref name="count"/>.</exception>
		/// <exception cref="T:System.ArgumentNullException">
		/// <para><paramref name="buffer"/> is null.</para>
		/// </exception>
		/// <exception cref="T:System.ArgumentOutOfRangeException">
		/// <para><paramref name="index"/> is less than 0.</para>
		/// <para>- or -</para>
		/// <para><paramref name="count"/> is less than 0.</para>
		/// </exception>
		public override void Write(char[] buffer, int index, int count)
		{
			if (!isOpen)
			{
				throw new ObjectDisposedException(null);
			}
			// prechecks
			if (buffer == null || index < 0 || count < 0 || buffer.Length - index < count)
			{
				// Invalid arguments are sent to the base TextWriter, which is expected to throw
				// the matching exception. If it does not throw, new string() below throws on the
				// same arguments.
				base.Write(buffer, index, count);	// propagate to base to make sure
			} 
			// good to go
			Debugger.Log(level, category, new string(buffer, index, count));
		}

		/// <summary>
		/// Gets the <see cref="T:System.Text.Encoding"/> in which the output is written.
		/// </summary>
		/// <value>The <see cref="P:Tortara.Diagnostics.DebuggerWriter.Encoding"/> in which the output is written.</value>
		public override Encoding Encoding
		{
			get
			{
				// This is a lazily created shared instance of little-endian UTF-16 without a byte
				// order mark. Concurrent first calls may each create one, which is harmless.
				if (encoding == null)
				{
					encoding = new UnicodeEncoding(false, false);
				}
				return encoding;
			}
		}

		/// <summary>
		/// This flag is true from construction until Dispose.
		/// </summary>
		bool isOpen;
		static UnicodeEncoding encoding;
		readonly int level;
		readonly string category;

		/// <summary>
		/// Gets the logging level for the logging messages written in this writer.
		/// </summary>
		/// <value>The logging level for the logging messages written in this writer.</value>
		/// <remarks>See <see cref="M:System.Diagnostics.Debugger.Log"/> for more information about the <see cref="P:Tortara.Diagnostics.DebuggerWriter.Level"/> property.</remarks>
		public int Level
		{
			get
			{
				return level;
			}
		}

		/// <summary>
		/// Gets the category for the logging messages written in this writer.
		/// </summary>
		/// <value>The category for the logging messages written in this writer.</value>
		/// <remarks>See <see cref="M:System.Diagnostics.Debugger.Log"/> for more information about the <see cref="P:Tortara.Diagnostics.DebuggerWriter.Category"/> property.</remarks>
		public string Category
		{
			get
			{
				return category;
			}
		}
	}
}
