/*
 * Represents a fixed-size or growable sequence of bits, with bit 0 as the lowest, behind one
 * abstract base that has several storage forms: an empty vector, a byte-packed list, a byte-packed
 * array, 32-bit and 64-bit word arrays, and a byte window over an array that only LZW compression
 * uses. Create and the implicit conversions choose the storage. Comparison, the two kinds of
 * equality, bit copying, appending and ToString are written once against GetBytes, GetInt, SetInt
 * and GetInt32, and each storage implements those for its own word size. Numeric equality ignores
 * high zero bits, while array equality needs the same length and the same bytes, and each has its
 * own comparer. LZW compression and decompression write and read variable-width codes through a
 * growable byte list and keep their string tables keyed by bit vectors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using PelsaVan.ComponentModel;

namespace PelsaVan.Collections.Generic
{
	[Serializable]
	public abstract partial class BitVector : VectorAssignableCollectionCore<bool>
	{
		/// <summary>
		/// Wraps the byte as an 8-bit ArrayOfByte; the int and long conversions below likewise give
		/// 32-bit and 64-bit vectors, with bit 0 the value's lowest bit.
		/// </summary>
		public static implicit operator BitVector(byte value)
		{
			return FromArray(value);
		}

		public static implicit operator BitVector(int value)
		{
			return FromArray(value);
		}

		public static implicit operator BitVector(long value)
		{
			return FromArray(value);
		}

		/// <summary>
		/// Picks storage by length: 0 or less gives the empty Null vector, under 32 bits gives a
		/// byte array, and from 32 up the parity of length / 32 picks the word size. For example 40
		/// gives 40 / 32 = 1, which is odd, so two 32-bit words with 24 unused bits; 64 gives 2,
		/// which is even, so one 64-bit word; 100 gives 3, so four 32-bit words.
		/// </summary>
		public static BitVector Create(int length)
		{
			if (length <= 0)
			{
				return new Null();
			}
			else if (length < 32)
			{
				return new ArrayOfByte(length);
			}
			else if ((length / 32) % 2 == 0)
			{
				return new ArrayOfInt64(length);
			}
			else
			{
				return new ArrayOfInt32(length);
			}
		}

		public static ArrayOfByte FromArray(params byte[] args)
		{
			return new ArrayOfByte(args);
		}

		public static ArrayOfInt32 FromArray(params int[] args)
		{
			return new ArrayOfInt32(args);
		}

		public static ArrayOfInt64 FromArray(params long[] args)
		{
			return new ArrayOfInt64(args);
		}

		public static ListOfByte CreateList()
		{
			return new ListOfByte();
		}

		/// <summary>
		/// Private, so only the nested storage types can derive from BitVector.
		/// </summary>
		BitVector() { }

		/// <summary>
		/// Chooses the text by size: up to 256 bits a binary string, above 1,048,576 bits a size in
		/// megabytes, above 32,768 bits a size in kilobytes, and in between hexadecimal with the
		/// highest byte first.
		/// </summary>
		public override sealed string ToString()
		{
			if (this.Count <= 256)
			{
				var result = BitLogic.ToBitString(this.GetBytes(false, 0, this.Count), "0", "1", " ");
				// GetBytes from the high end yields the partial top byte first, so for Count = 12
				// reminder is 4 and the first 8 - 4 = 4 characters are cut, which removes that
				// byte's unused digits when ToBitString writes eight digits per byte; a whole
				// number of bytes cuts nothing.
				var reminder = this.Count % 8;

				return result.Substring(reminder == 0 ? 0 : 8 - reminder);
			}
			else if (this.Count > 1024 * 1024)
			{
				// Bits are divided by 1024 twice and then by 8 to give megabytes; 16,777,216 bits
				// print as 2.0 M bytes.
				var length_megabyte = (double)this.Count / 1024 / 1024 / 8;

				return length_megabyte.ToString("F1") + " M bytes";
			}
			else if (this.Count > 32 * 1024)
			{
				var length_kilobyte = (double)this.Count / 1024 / 8;

				return length_kilobyte.ToString("F1") + " K bytes";
			}
			else
			{
				// Bytes needed for Count bits, rounded up; 300 bits need 38.
				var count_byte = (this.Count + 7) / 8;

				return this.GetBytes(false, 0, this.Count).Select(
					(b, i) =>
					{
						var result = b.ToString("X2");
						// index counts down from the top byte, so it is 0 on the last byte
						// yielded, the lowest one, and separators line up in groups of eight bytes
						// from the low end.
						var index = count_byte - 1 - i;

						// Every eighth byte from the low end gets a suffix: the lowest byte gets
						// H, every 64th byte ends its line with a slash, and the others get a
						// space. With 16 bytes, a space follows the eighth byte printed and H
						// follows the sixteenth.
						if ((index & 7) == 0)
						{
							if (index == 0)
							{
								return result + "H";

							}
							else if ((index & 63) == 0)
							{
								return result + "/\r\n";
							}
							else
							{
								return result + " ";
							}
						}

						return result;

					}).ToSingleString();
			}
		}

		protected override sealed bool IsReadOnlyImpl()
		{
			return false;
		}

		/// <summary>
		/// Compares the vectors as unsigned numbers with bit 0 lowest, so vectors of different
		/// lengths compare equal when the extra high bits are zero; a null other gives -1.
		/// </summary>
		public virtual int CompareTo(BitVector other)
		{
			if (other == null)
			{
				return -1;
			}

			int this_count = this.CountImpl();
			int other_count = other.CountImpl();

			// When this is longer, any set bit above other's length makes this larger; otherwise
			// this_count becomes the number of high bits to skip, so both sides are then read over
			// the same width. For 20 bits against 12, the top 8 bits are checked and then the low
			// 12 bits of each are compared.
			if (this_count > other_count)
			{
				foreach (var b in this.GetBytes(true, other_count, this_count))
				{
					if (b != 0)
					{
						return 1;
					}
				}

				this_count -= other_count;
				other_count = 0;
			}
			else if (other_count > this_count)
			{
				foreach (var b in other.GetBytes(true, this_count, other_count))
				{
					if (b != 0)
					{
						return -1;
					}
				}

				other_count -= this_count;
				this_count = 0;
			}
			else
			{
				this_count = 0;
				other_count = 0;
			}

			// Both enumerations run from the high end over the same number of bits, so their bytes
			// line up and the first byte that differs decides, compared as an unsigned byte.
			using (var a = this.GetBytes(false, this_count, this.CountImpl()).GetEnumerator())
			using (var o = other.GetBytes(false, other_count, other.CountImpl()).GetEnumerator())
			{
				while (a.MoveNext() && o.MoveNext())
				{
					var cmp = a.Current.CompareTo(o.Current);

					if (cmp != 0)
					{
						return cmp;
					}
				}
			}

			return 0;
		}

		/// <summary>
		/// Numeric equality: an 8-bit 0x05 and a 32-bit 5 are equal here, but not under
		/// ArrayEquals.
		/// </summary>
		public bool BitEquals(BitVector other)
		{
			return this.CompareTo(other) == 0;
		}

		/// <summary>
		/// Exact equality: the lengths must match, and then every byte from the low end must match.
		/// </summary>
		public bool ArrayEquals(BitVector other)
		{
			if (other == null)
			{
				return false;
			}

			var this_count = this.CountImpl();
			var other_count = other.CountImpl();

			if (this_count != other_count)
			{
				return false;
			}

			using (var a = this.GetBytes(true, 0, this_count).GetEnumerator())
			using (var o = other.GetBytes(true, 0, other_count).GetEnumerator())
			{
				while (a.MoveNext() && o.MoveNext())
				{
					if (a.Current != o.Current)
					{
						return false;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Overwrites this from startBit with bits, cut down to what fits; a null source, a
		/// negative start or no room leaves this unchanged. The source is walked as 32-bit words
		/// from the lowest and written with SetInt, with the last word carrying only the bits that
		/// remain, so the source must support GetInt32, which PartOfByteArray does not. Copying 40
		/// bits to bit 10 writes 32 bits at 10 and then 8 bits at 42.
		/// </summary>
		public void SetBits(int startBit, BitVector bits)
		{
			if (bits == null)
			{
				return;
			}

			var bits_count = bits.CountImpl();
			var base_count = this.CountImpl();

			bits_count = Math.Min(bits_count, base_count - startBit);

			if (bits_count <= 0 || startBit < 0)
			{
				return;
			}

			foreach (var data in bits.GetInt32())
			{
				if (bits_count <= 32)
				{
					this.SetInt(startBit, bits_count, data);
					break;
				}
				else
				{
					this.SetInt(startBit, 32, data);
					bits_count -= 32;
					startBit += 32;
				}
			}
		}

		/// <summary>
		/// Copies takeBit bits from startBit into a new ArrayOfByte, lowest bit first, with takeBit
		/// shortened to the bits available; returns null, not an empty vector, when nothing can be
		/// taken or startBit is negative.
		/// </summary>
		public BitVector GetBits(int startBit, int takeBit)
		{
			var this_count = this.CountImpl();
			takeBit = Math.Min(takeBit, this_count - startBit);

			if (takeBit <= 0 || startBit < 0)
			{
				return null;
			}
			else
			{
				var vector = new ArrayOfByte(takeBit);
				var data = vector.CompositeBase;
				var index = 0;

				// Bytes arrive lowest first and fill the array in order; their count equals the
				// array length because both round takeBit up to whole bytes.
				foreach (var b in this.GetBytes(true, startBit, takeBit))
				{
					data[index] = b;
					index++;
				}

				return vector;
			}
		}

		/// <summary>
		/// Returns a new vector with this in the low bits and bits directly above them; with null
		/// bits it returns this itself, not a copy. Five bits plus three bits give Create(8), with
		/// this at bits 0 to 4 and bits at 5 to 7.
		/// </summary>
		public BitVector CreateAppended(BitVector bits)
		{
			if (bits == null)
			{
				return this;
			}

			var result = Create(this.Count + bits.Count);

			result.SetBits(0, this);
			result.SetBits(this.Count, bits);

			return result;
		}

		#region Lzw Methods

		sealed partial class PartOfByteArray : BitVector
		{
			/// <summary>
			/// The window starts empty at byte 0 of the given array; clones share that array, so
			/// its bytes must not change while windows are used as table keys.
			/// </summary>
			internal PartOfByteArray(byte[] baseArray)
			{
				_base_array = baseArray;
			}

			/// <summary>
			/// Copies only the window bounds; the clone shares _base_array, so LzwCompressCore8 can
			/// keep it as a dictionary key while the original window moves on.
			/// </summary>
			public PartOfByteArray Clone()
			{
				return new PartOfByteArray(_base_array)
				{
					_count_index = _count_index,
					_start_index = _start_index,
				};
			}



			public int ByteCountMax
			{
				get
				{
					return _base_array.Length;
				}
			}

			/// <summary>
			/// Window length in bytes; the setter passes the value through Limit with 0 and the
			/// number of bytes after the start.
			/// </summary>
			public int ByteCount
			{
				get
				{
					return _count_index;
				}
				set
				{
					_count_index = value.Limit(0, _base_array.Length - _start_index);
				}
			}


			/// <summary>
			/// One past the window's last byte; LzwCompressCore8 compares it with ByteCountMax to
			/// detect the end of the input.
			/// </summary>
			public int ByteEnd
			{
				get
				{
					return _count_index + _start_index;
				}
			}

			public int ByteStart
			{
				get
				{
					return _start_index;
				}

				set
				{
					// Moving the start also empties the window.
					_start_index = value.Limit(0, _base_array.Length - 1);
					_count_index = 0;
				}
			}

			/// <summary>
			/// Reads the window's first bytes as a little-endian int, taking the count from the
			/// window length mod 8: lengths 1 to 4 read that many bytes, 5 to 7 read one to three,
			/// and 0 or 8 give 0. Bytes 0x34, 0x12 with length 2 give 0x1234; LzwCompressCore8
			/// calls this only when the window is exactly one symbol long.
			/// </summary>
			public int GetByteInt()
			{
				switch (_count_index & 7)
				{
					case 0:
						return 0;

					case 4:
						var data4 = _base_array[_start_index] |
							(_base_array[_start_index + 1] << 8) |
							(_base_array[_start_index + 2] << 16);

						// A top byte of 0xFF fills the result's high byte, giving a negative int.
						if (_base_array[_start_index + 3] == 0xFF)
						{
							return data4 | unchecked((int)0xFF000000);
						}
						else
						{
							return data4 | (_base_array[_start_index + 3] << 24);
						}

					case 3:
					case 7:
						return _base_array[_start_index] |
							(_base_array[_start_index + 1] << 8) |
							(_base_array[_start_index + 2] << 16);

					case 2:
					case 6:
						return _base_array[_start_index] |
							(_base_array[_start_index + 1] << 8);

					default:
						return _base_array[_start_index];
				}
			}

			#region BitVector Members

			/// <summary>
			/// Only whole bytes count, eight bits for each byte in the window.
			/// </summary>
			protected override sealed int CountImpl()
			{
				return _count_index * 8;
			}

			/// <summary>
			/// Low-first enumeration yields exactly the window's bytes and ignores skipBit and
			/// takeBit; together with CountImpl, this is all that ArrayEquals and
			/// EqualityComparerArray read, which is what lets a window act as a table key.
			/// </summary>
			public override sealed IEnumerable<byte> GetBytes(bool startsWithLower, int skipBit, int takeBit)
			{
				if (startsWithLower)
				{
					for (var i = _start_index; i < _start_index + _count_index; i++)
					{
						yield return _base_array[i];
					}
				}
				else
				{
					for (var i = _start_index + _count_index - 1; i >= 0; i--)
					{
						yield return _base_array[i];
					}
				}
			}

			/// <summary>
			/// Bit-level access is not supported on a window; only the byte-level members work.
			/// </summary>
			public override sealed int GetInt(int bitIndex, int bitLength)
			{
				throw Checker.NotSupported(1, null);
			}

			public override sealed void SetInt(int bitIndex, int bitLength, int data)
			{
				throw Checker.NotSupported(1, null);
			}

			public override sealed int MaxOneBitIndex()
			{
				throw Checker.NotSupported(1, null);
			}

			public override sealed IEnumerable<int> GetInt32()
			{
				throw Checker.NotSupported(1, null);
			}

			public override sealed IEnumerable<long> GetInt64()
			{
				throw Checker.NotSupported(1, null);
			}

			protected override sealed void SetImpl(int index, bool value)
			{
				throw Checker.NotSupported(1, null);
			}

			protected override sealed bool GetImpl(int index)
			{
				throw Checker.NotSupported(1, null);
			}

			#endregion
		}

		/// <summary>
		/// Decodes an LZW code stream held in this vector. Codes below 1 &lt;&lt; minimumCodeSide
		/// are single symbols of minimumCodeSide bits, the next code clears the table, the code
		/// after that ends the stream when useEndCode is set, and later codes index strings built
		/// while decoding. Codes are read lowest bit first, they widen as the table grows, and
		/// decoded strings are appended to a growable byte list.
		/// </summary>
		public BitVector LzwDecompress(int minimumCodeSide, bool useEndCode = true)
		{
			Checker.ArgumentTrue(minimumCodeSide >= 2, 1, null);

			var table = new Dictionary<int, BitVector>();
			// With minimumCodeSide = 8, clear is 256, end is 257 and code_length is 258, the first
			// table code; without an end code, code_length is 257.
			var code = 1 << minimumCodeSide;
			var clear_code = code++;
			var end_code = useEndCode ? code++ : -1;
			var code_length = code;

			// Code width is one more than the floor log2 of the next code to be assigned; for 258
			// that is 9 bits, widening to 10 once the next code reaches 512.
			var side = BitLogic.Log2(table.Count + code_length) + 1;

			var position = 0;

			var result = new ListOfByte();
			var previous = Create(0);

			while (position + side <= this.Count)
			{
				// Recomputed before each read because the previous code may have added a table
				// entry.
				side = BitLogic.Log2(table.Count + code_length) + 1;
				var current_code = this.GetInt(position, side);
				position += side;

				BitVector current;
				BitVector next;

				if (current_code < code_length)
				{
					if (current_code == clear_code)
					{
						// A clear code resets both the table and previous, so the next code adds
						// no entry.
						table.Clear();
						previous = Create(0);
						continue;
					}
					else if (current_code == end_code)
					{
						break;
					}
					else
					{
						// A literal becomes a one-symbol vector holding the code; SetInt keeps
						// only its low minimumCodeSide bits, since Create(minimumCodeSide) has
						// that length.
						current = Create(minimumCodeSide);
						current.SetInt(0, 32, current_code);
						// The candidate entry is previous followed by the first symbol of the
						// current string, placed above previous's bits.
						next = previous.CreateAppended(current.GetBits(0, minimumCodeSide));
					}
				}
				else if (table.ContainsKey(current_code))
				{
					current = table[current_code];
					next = previous.CreateAppended(current.GetBits(0, minimumCodeSide));
				}
				else
				{
					// A code not yet in the table is the one being defined right now, so its
					// string is previous plus previous's own first symbol.
					next = previous.CreateAppended(previous.GetBits(0, minimumCodeSide));
					current = next;
				}

				// An entry is added only once a previous string exists, so the first code after
				// the start or after a clear adds nothing; codes are assigned in sequence from
				// code_length.
				if (previous.Count > 0)
				{
					table[table.Count + code_length] = next;
				}

				result.Append(current);
				previous = current;
			}

			return result;
		}

		/// <summary>
		/// Encodes this vector with LZW in symbols of minimumCodeSide bits, with codes widening up
		/// to maximumCodeSide bits before the table is cleared. Multiples of 8 take the byte-window
		/// path with minimumCodeSide / 8 bytes per symbol; other widths work on bits.
		/// </summary>
		public BitVector LzwCompress(int minimumCodeSide, int maximumCodeSide, bool useEndCode = true, bool initialResetTable = true)
		{
			Checker.ArgumentTrue(minimumCodeSide >= 2, 1, null);

			if ((minimumCodeSide & 7) == 0)
			{
				return this.LzwCompressCore8(minimumCodeSide / 8, maximumCodeSide, useEndCode, initialResetTable);
			}
			else
			{
				return this.LzwCompressCore(minimumCodeSide, maximumCodeSide, useEndCode, initialResetTable);
			}
		}

		/// <summary>
		/// Greedy LZW over bit symbols: current_part grows one symbol at a time while it is a known
		/// string, and when the extended string is new it is added to the table and current_part is
		/// emitted as a literal or a table code, appended to a growable byte list.
		/// </summary>
		BitVector LzwCompressCore(int minimumCodeSide, int maximumCodeSide, bool useEndCode, bool initialResetTable)
		{
			// Strings are keyed by exact length and bits, so strings that differ only by trailing
			// zero symbols stay distinct.
			var table = new Dictionary<BitVector, int>(new EqualityComparerArray());
			var code = 1 << minimumCodeSide;
			var clear_code = code++;
			var end_code = useEndCode ? code++ : -1;
			var code_length = code;
			// Table size at which a clear code is written and the table emptied; with
			// minimumCodeSide = 4 and maximumCodeSide = 12, code_length is 18 and the limit is
			// 4096 - 18 - 1 = 4077.
			var max_table_count = (1 << maximumCodeSide) - code_length - 1;

			var result = new ListOfByte();

			// Width of the highest fixed code; for code_length 18 this is floor log2 of 17 plus
			// one, which is 5 bits.
			var side = BitLogic.Log2(table.Count + code_length - 1) + 1;

			if (initialResetTable)
			{
				result.Append(clear_code, side);
			}

			var position = 0;
			// pre_part is the empty vector that current_part goes back to after each emitted code.
			var pre_part = Create(0);
			var current_part = pre_part;

			while (position + current_part.Count < this.Count)
			{
				// Next candidate: current_part plus one more symbol; GetBits shortens it at the
				// end of the input.
				var key_value = this.GetBits(position, current_part.Count + minimumCodeSide);

				// A single symbol is never stored, because literals have fixed codes; it always
				// takes the else branch and starts a new string.
				if (key_value.Count > minimumCodeSide && table.ContainsKey(key_value) == false)
				{
					table[key_value] = table.Count + code_length;
					// Width of the code written now; after the first insert with code_length 18, 1
					// + 18 - 2 = 17 gives 5 bits.
					side = BitLogic.Log2(table.Count + code_length - 2) + 1;

					// A one-symbol string is emitted as its own value, and any longer string by
					// its table code.
					if (current_part.Count == minimumCodeSide)
					{
						result.Append(current_part.GetInt(0, side), side);
					}
					else
					{
						result.Append(table[current_part], side);
					}

					// The next string starts right after the emitted one, so the symbol that made
					// the new entry is read again as its first symbol.
					position += current_part.Count;
					current_part = pre_part;

					// The clear code uses the current width, and decoding restarts from an empty
					// table at that point.
					if (table.Count >= max_table_count)
					{
						result.Append(clear_code, side);
						table.Clear();
					}
				}
				else
				{
					current_part = key_value;
				}
			}

			// The string still pending at the end of input is emitted as its table code, as its
			// literal value, or, when it is neither, as the next unassigned code.
			if (current_part.Count > 0)
			{
				side = BitLogic.Log2(table.Count + code_length - 1) + 1;

				if (table.ContainsKey(current_part))
				{
					result.Append(table[current_part], side);
				}
				else if (current_part.Count == minimumCodeSide)
				{
					result.Append(current_part.GetInt(0, side), side);
				}
				else
				{
					result.Append(table.Count + code_length, side);
				}
			}

			// The end code is written with the last width used.
			if (useEndCode)
			{
				result.Append(end_code, side);
			}

			return result;
		}

		/// <summary>
		/// Same LZW scheme as LzwCompressCore, but on whole bytes: the input is copied once into a
		/// byte array, and position is a window over it that serves as both cursor and lookup key,
		/// so no string is copied. Symbols are readByte bytes wide, and the window grows one byte
		/// at a time.
		/// </summary>
		BitVector LzwCompressCore8(int readByte, int maximumCodeSide, bool useEndCode, bool initialResetTable)
		{
			var table = new Dictionary<BitVector, int>(new EqualityComparerArray());
			var code = 1 << (readByte * 8);
			var clear_code = code++;
			var end_code = useEndCode ? code++ : -1;
			var code_length = code;
			var max_table_count = (1 << maximumCodeSide) - code_length - 1;

			var result = new ListOfByte();

			var side = BitLogic.Log2(table.Count + code_length - 1) + 1;

			if (initialResetTable)
			{
				result.Append(clear_code, side);
			}

			// Bytes are taken lowest first, so the first symbol is the lowest readByte bytes.
			var position = new PartOfByteArray(this.GetBytes(true, 0, this.Count).ToArrayCast<byte>());

			while (true)
			{
				// Grows the window until it is longer than one symbol and not a known string, or
				// until it reaches the end of the input.
				while (position.ByteCount <= readByte || table.ContainsKey(position))
				{
					position.ByteCount++;

					if (position.ByteEnd == position.ByteCountMax)
					{
						break;
					}
				}

				// A new string has been found unless the input ran out while the window was still
				// a known string or no longer than one symbol; in that case the loop ends and the
				// tail code below handles what is left.
				if (position.ByteEnd != position.ByteCountMax || (position.ByteCount > readByte && !table.ContainsKey(position)))
				{
					// The clone, which shares the byte array, becomes the table key; the window
					// then drops its last byte to get back to the longest known prefix, and that
					// prefix is emitted.
					var current = position.Clone();

					position.ByteCount--;

					table[current] = table.Count + code_length;
					side = BitLogic.Log2(table.Count + code_length - 2) + 1;

					// A prefix of exactly readByte bytes is a literal, read as its little-endian
					// value by GetByteInt.
					if (position.ByteCount == readByte)
					{
						result.Append(position.GetByteInt(), side);
					}
					else
					{
						result.Append(table[position], side);
					}

					// Starting the next window at the end of the emitted prefix also empties it.
					position.ByteStart = position.ByteEnd;

					if (table.Count >= max_table_count)
					{
						result.Append(clear_code, side);
						table.Clear();
					}
				}
				else
				{
					break;
				}
			}

			if (position.ByteCount > 0)
			{
				side = BitLogic.Log2(table.Count + code_length - 1) + 1;

				if (table.ContainsKey(position))
				{
					result.Append(table[position], side);
				}
				else if (position.ByteCount == readByte)
				{
					result.Append(position.GetByteInt(), side);
				}
				else
				{
					result.Append(table.Count + code_length, side);
				}
			}

			if (useEndCode)
			{
				result.Append(end_code, side);
			}

			return result;
		}

		#endregion

		#region Comparer

		/// <summary>
		/// Numeric equality through BitEquals, with a hash that agrees with it: the length is not
		/// hashed and zero bytes add nothing, so vectors that differ only in high zero bits hash
		/// alike; only the lowest 32 bytes are mixed.
		/// </summary>
		public class EqualityComparerNumber : EqualityComparer<BitVector>
		{
			public override sealed bool Equals(BitVector x, BitVector y)
			{
				if (x == null)
				{
					return y == null;
				}
				else
				{
					if (y == null)
					{
						return false;
					}
					else
					{
						var result = x.BitEquals(y);

						return result;
					}
				}
			}

			public override sealed int GetHashCode(BitVector obj)
			{
				if (obj == null)
				{
					return 0;
				}
				else
				{
					var result = 1.GetHashCode();
					var sum = 0;
					var side = 1;

					foreach (var data in obj.GetBytes(true, 0, obj.Count).Take(32))
					{
						// The shift grows by 9 per byte so that position matters; C# uses only the
						// low five bits of an int shift count, so from the fifth byte the shifts
						// wrap, with 37 acting as 5.
						sum = sum ^ (data.GetHashCode() << side);
						side += 8 + 1;

						// A byte's hash is its value, so zero bytes contribute nothing; the
						// running sum is folded into the result at each nonzero byte.
						if (data != 0)
						{
							result = result ^ sum;
							sum = 0;
						}
					}

					return result;
				}
			}
		}

		/// <summary>
		/// Exact equality through ArrayEquals; the hash includes Count and the lowest 8 bytes,
		/// which agrees with ArrayEquals rejecting different lengths. The LZW compression tables
		/// use this comparer.
		/// </summary>
		public class EqualityComparerArray : EqualityComparer<BitVector>
		{
			public override sealed bool Equals(BitVector x, BitVector y)
			{
				if (x == null)
				{
					return y == null;
				}
				else
				{
					if (y == null)
					{
						return false;
					}
					else
					{
						var result = x.ArrayEquals(y);

						return result;
					}
				}
			}

			public override sealed int GetHashCode(BitVector obj)
			{
				if (obj == null)
				{
					return 0;
				}
				else
				{
					var result = obj.Count.GetHashCode();
					var sum = 0;
					var side = 1;

					foreach (var data in obj.GetBytes(true, 0, obj.Count).Take(8))
					{
						sum = sum ^ (data.GetHashCode() << side);
						// Steps of 5 bits per byte; the eighth byte's shift of 36 wraps to 4, as
						// in EqualityComparerNumber.
						side += 4 + 1;

						if (data != 0)
						{
							result = result ^ sum;
							sum = 0;
						}
					}

					return result;
				}
			}
		}

		#endregion

		/// <summary>
		/// Zero-length vector that Create returns for lengths of 0 or less: writes are ignored,
		/// reads give zero, false or nothing, and MaxOneBitIndex reports no set bit.
		/// </summary>
		class Null : BitVector
		{
			public override sealed void SetInt(int bitIndex, int bitLength, int data)
			{
			}

			public override sealed int GetInt(int bitIndex, int bitLength)
			{
				return 0;
			}

			public override sealed int MaxOneBitIndex()
			{
				return -1;
			}

			public override sealed IEnumerable<byte> GetBytes(bool startsWithLower, int skipBit, int takeBit)
			{
				return Enumerable.Empty<byte>();
			}

			public override sealed IEnumerable<int> GetInt32()
			{
				return Enumerable.Empty<int>();
			}

			public override sealed IEnumerable<long> GetInt64()
			{
				return Enumerable.Empty<long>();
			}

			protected override sealed void SetImpl(int index, bool value)
			{
			}

			protected override sealed bool GetImpl(int index)
			{
				return false;
			}

			protected override sealed int CountImpl()
			{
				return 0;
			}
		}

		public abstract partial class ListOfByteCore : BitVector
		{
			/// <summary>
			/// Byte-packed storage keeps bit i as bit i % 8 of byte i / 8, and the high
			/// _ignore_length bits of the last byte are unused. Mask gives a byte with the low
			/// length bits set: Mask(3) is 0x07, and 8 or more gives 0xFF.
			/// </summary>
			internal static byte Mask(int length)
			{
				if (length < 8)
				{
					return unchecked((byte)~(-1 << length));
				}
				else
				{
					return byte.MaxValue;
				}
			}

			internal ListOfByteCore() { }

			/// <summary>
			/// 13 bits are stored in 2 bytes with 3 unused, so 16 - 3 = 13.
			/// </summary>
			protected override sealed int CountImpl()
			{
				return (this._data.Count * 8) - _ignore_length;
			}

			protected override sealed bool GetImpl(int index)
			{
				var bit = (this._data[index / 8] >> (index & 7)) & 1;

				return bit == 1;
			}

			protected override sealed void SetImpl(int index, bool value)
			{
				var digit = 1 << (index & 7);

				if (value)
				{
					_data[index / 8] = (byte)(_data[index / 8] | unchecked((byte)digit));
				}
				else
				{
					_data[index / 8] = (byte)(_data[index / 8] & unchecked((byte)~digit));
				}
			}

			protected override sealed IEnumerable GetBaseCollection()
			{
				return this._data;
			}

			/// <summary>
			/// Clears the unused high bits of the last byte; with 3 unused, it ANDs that byte with
			/// Mask(5) = 0x1F.
			/// </summary>
			internal void Set0()
			{
				if (_ignore_length != 0)
				{
					_data[_data.Count - 1] = (byte)(_data[_data.Count - 1] & Mask(8 - _ignore_length));
				}
			}

			public override sealed int CompareTo(BitVector other)
			{
				return base.CompareTo(other);
			}

			/// <summary>
			/// Scans bytes from the top; the first nonzero byte gives its highest bit plus eight
			/// for each lower byte, so byte 2 holding 0x10 gives 4 + 16 = 20.
			/// </summary>
			public override sealed int MaxOneBitIndex()
			{
				for (var i = this._data.Count - 1; i >= 0; i--)
				{
					if (this._data[(int)i] != 0)
					{
						var result = BitLogic.Log2(this._data[(int)i]) + (i * 8);

						return (int)result;
					}
				}

				return -1;
			}

			public override sealed IEnumerable<long> GetInt64()
			{
				return BitLogic.ToInt64(this.GetBytes(true, 0, this.Count));
			}

			public override sealed IEnumerable<int> GetInt32()
			{
				return BitLogic.ToInt32(this.GetBytes(true, 0, this.Count));
			}

			/// <summary>
			/// Clamps takeBit to the bits after skipBit and turns the request into an inclusive bit
			/// range: low-first reads go up from skipBit, while high-first reads count skipBit down
			/// from the top and go down. For 20 bits, skip 4 and take 8 from the high end, the
			/// range is bits 15 down to 8.
			/// </summary>
			public override sealed IEnumerable<byte> GetBytes(bool startsWithLower, int skipBit, int takeBit)
			{
				var count = this.CountImpl();
				takeBit = Math.Min(takeBit, count - skipBit);

				if (takeBit <= 0)
				{
					return Enumerable.Empty<byte>();
				}
				else
				{
					// The whole vector read from the low end returns the backing list itself, not
					// a copy, including any unused bits in the last byte.
					if (startsWithLower && takeBit == count)
					{
						return _data;
					}
					else
					{
						int start;
						int end;

						if (startsWithLower)
						{
							start = skipBit;
							end = start + (takeBit - 1);
						}
						else
						{
							start = (count - 1) - skipBit;
							end = start - (takeBit - 1);
						}

						// A single bit gives start equal to end, so it takes the ascending path in
						// either direction.
						if (start <= end)
						{
							return GetBytesCoreFromLower(start, end);
						}
						else
						{
							return GetBytesCoreFromHigher(start, end);
						}
					}
				}
			}

			/// <summary>
			/// Yields bits start to end as bytes, lowest first, each built by BitLoShift from two
			/// neighbouring stored bytes offset by lo_shift, and ends with a masked partial byte
			/// when the bit count is not a multiple of 8.
			/// </summary>
			private IEnumerable<byte> GetBytesCoreFromLower(int start, int end)
			{
				var lo_shift = start & 7;
				var start_i = start >> 3;
				var end_i = end >> 3;

				// Bits in the final partial byte. For start 3 and end 12 it is 5 - 3 = 2: one full
				// byte of bits 3 to 10, then bits 11 and 12. For start 5 and end 10 it is -2, so
				// it becomes 6 and end_i drops to byte 0, leaving only the partial byte, built
				// across bytes 0 and 1. For start 3 and end 10 it is 0, and no partial byte
				// follows.
				var last_bit_length = ((end & 7) + 1) - lo_shift;

				if (last_bit_length < 0)
				{
					last_bit_length += 8;
					end_i--;
				}

				byte lower = this._data[start_i];

				for (int i = start_i + 1; i <= end_i; i++)
				{
					byte higher = this._data[i];
					byte current = BitLogic.BitLoShift(higher, lower, lo_shift);

					yield return current;

					lower = higher;
				}

				if (last_bit_length > 0)
				{
					var mask = Mask(last_bit_length);

					// The partial byte spans two stored bytes when its bits run past bit 7 of
					// lower.
					if (lo_shift + last_bit_length > 8)
					{
						byte higher = this._data[end_i + 1];

						yield return (byte)(BitLogic.BitLoShift(higher, lower, lo_shift) & mask);
					}
					else
					{
						yield return (byte)((lower >> lo_shift) & mask);
					}
				}
			}

			/// <summary>
			/// Yields bits from start down to end, highest first, with byte boundaries aligned to
			/// end: first the partial top byte, then full bytes going down, which is the order
			/// ToString expects.
			/// </summary>
			private IEnumerable<byte> GetBytesCoreFromHigher(int start, int end)
			{
				var lo_shift = end & 7;
				var start_i = start >> 3;
				var end_i = end >> 3;

				byte higher = this._data[start_i];
				// Bits in the partial top byte. For start 12 and end 3 it is 5 - 3 = 2, bits 11
				// and 12, followed by one full byte of bits 3 to 10. For start 10 and end 5 it is
				// -2, so it becomes 6 and start_i moves down to byte 0. A value of 0 means the top
				// byte is full and nothing partial is yielded.
				var first_bit_length = ((start & 7) + 1) - lo_shift;

				if (first_bit_length < 0)
				{
					first_bit_length += 8;
					start_i--;
				}

				if (first_bit_length > 0)
				{
					var mask = Mask(first_bit_length);
					int data = BitLogic.BitLoShift(higher, this._data[start_i], lo_shift) & mask;

					yield return (byte)data;
				}

				// Read again because start_i may have moved down, so the full bytes continue from
				// the right stored byte.
				higher = this._data[start_i];

				for (int i = start_i - 1; i >= end_i; i--)
				{
					byte lower = this._data[i];
					byte current = BitLogic.BitLoShift(higher, lower, lo_shift);

					yield return current;

					higher = lower;
				}
			}
		}

		public partial class ListOfByte : ListOfByteCore, IComposite<List<byte>>
		{
			/// <summary>
			/// The live backing list; changing it directly changes Count by 8 bits per byte while
			/// _f_ignore_length stays as it was.
			/// </summary>
			public List<byte> CompositeBase
			{
				get
				{
					return _f_data;
				}
			}

			internal override sealed IList<byte> _data
			{
				get
				{
					return _f_data;
				}
			}

			internal override sealed int _ignore_length
			{
				get
				{
					return _f_ignore_length;
				}
			}

			public ListOfByte()
			{
				_f_data = new List<byte>();
			}

			/// <summary>
			/// Leaves an empty vector with no unused bits.
			/// </summary>
			public void Clear()
			{
				_f_data.Clear();
				_f_ignore_length = 0;
			}

			/// <summary>
			/// Grows the list to fit bits and writes them right after the current last bit; a null
			/// bits does nothing.
			/// </summary>
			public void Append(BitVector bits)
			{
				if (bits == null)
				{
					return;
				}

				var position = this.Count;

				// _f_ignore_length goes negative by the bits that do not fit in the unused high
				// bits; those are added as whole bytes, and the remainder becomes the new unused
				// count. From empty, appending 9 bits gives -9, then count 1 with -1, then count 2
				// with 7 unused: 2 bytes holding 9 bits.
				_f_ignore_length -= bits.Count;

				if (_ignore_length < 0)
				{
					var count = ((-_ignore_length) / 8);
					_f_ignore_length += count * 8;

					if (_ignore_length < 0)
					{
						_f_ignore_length += 8;
						count += 1;
					}

					_f_data.AddRange(TypeInference.Cache<byte>(0).Repeat(count));
				}

				// position is the Count before growing, so SetBits writes the new bits over the
				// added space.
				this.SetBits(position, bits);
			}

			/// <summary>
			/// Appends the low length bits of value, low bit first; LZW uses it to write codes of a
			/// given width. Above 64 bits, the extra bits come from the new array's other words,
			/// which start at zero.
			/// </summary>
			public void Append(long value, int length)
			{
				if (length <= 0)
				{
					return;
				}

				var list = new ArrayOfInt64(length);

				list.CompositeBase[0] = value;
				// Set0 clears the bits of value above length, so Append(256, 9) adds exactly the
				// nine bits of 256.
				list.Set0();

				this.Append(list);
			}

			/// <summary>
			/// Writes up to 32 bits, clamped to the bits that remain, by loading every byte the
			/// field touches into a long with the lowest byte lowest, replacing the masked bits and
			/// storing the bytes back. At most 32 bits plus a 7-bit offset are touched, which fits
			/// in 5 bytes of the long.
			/// </summary>
			public override sealed void SetInt(int bitIndex, int bitLength, int data)
			{
				var length = Math.Min(32, Math.Min(bitLength, this.CountImpl() - bitIndex));

				if (length <= 0 || bitIndex < 0)
				{
					return;
				}

				var index = bitIndex >> 3;
				var digit = bitIndex & 7;

				var mask = ArrayOfInt64.Mask(length);

				mask <<= digit;
				var datal = (long)data << digit;

				var big_data = 0L;
				// Bytes up to the last one the field reaches; for bitIndex 5 and length 10 that is
				// (5 + 10 + 7) / 8 = 2, meaning bytes 0 and 1.
				var max = Math.Min(_data.Count, (bitIndex + length + 8 - 1) / 8);

				for (int i = max - 1; i >= index; i--)
				{
					big_data <<= 8;
					big_data |= _data[i];
				}

				datal = (big_data & (~mask)) | (datal & mask);

				for (int i = index; i < max; i++)
				{
					_data[i] = (byte)(datal & 0xFF);
					datal >>= 8;
				}
			}

			/// <summary>
			/// Reads up to 32 bits from bitIndex as bytes from the low end and assembles them
			/// little-endian, so the first byte supplies bits 0 to 7 of the result.
			/// </summary>
			public override sealed int GetInt(int bitIndex, int bitLength)
			{
				var length = Math.Min(32, Math.Min(bitLength, this.CountImpl() - bitIndex));

				if (length <= 0 || bitIndex < 0)
				{
					return 0;
				}

				var i = 0;
				var result = 0;

				foreach (var b in this.GetBytes(true, bitIndex, length))
				{
					result |= b << (8 * i);

					i++;
				}

				return result;
			}
		}

		public partial class ArrayOfByte : ListOfByteCore, IComposite<byte[]>
		{
			/// <summary>
			/// Fixed-size byte storage; CompositeBase is the backing array itself.
			/// </summary>
			public byte[] CompositeBase
			{
				get
				{
					return _f_data;
				}
			}

			internal sealed override IList<byte> _data
			{
				get
				{
					return _f_data;
				}
			}

			internal sealed override int _ignore_length
			{
				get
				{
					return _f_ignore_length;
				}
			}

			/// <summary>
			/// Allocates bitLength / 8 bytes, rounded up; 13 bits give 2 bytes and (8 - 5) &amp; 7
			/// = 3 unused, while 16 bits give 0 unused. A bitLength of 0 gives an empty array,
			/// which the other constructor rejects; Create returns Null for such lengths instead.
			/// </summary>
			public ArrayOfByte(int bitLength) : this(new byte[(bitLength + 8 - 1) / 8])
			{
				_f_ignore_length = (8 - (bitLength & 7)) & 7;
			}

			/// <summary>
			/// Wraps the caller's array without copying, so writes through the vector change that
			/// array; the array must have at least one byte and fewer than 268,435,455.
			/// </summary>
			public ArrayOfByte(byte[] data)
			{
				Checker.ArgumentNotNull(data, 1, null);
				Checker.ArgumentTrue(data.Length > 0, 1, null);
				Checker.ArgumentTrue(data.Length < 268435455, 1, null);

				_f_data = data;
				_f_ignore_length = 0;
			}

			/// <summary>
			/// Same read-modify-write as ListOfByte.SetInt, with a fast path that loads and stores
			/// the eight bytes from index as one long.
			/// </summary>
			public unsafe override sealed void SetInt(int bitIndex, int bitLength, int data)
			{
				var length = Math.Min(32, Math.Min(bitLength, this.CountImpl() - bitIndex));

				if (length <= 0 || bitIndex < 0)
				{
					return;
				}

				var index = bitIndex >> 3;
				var digit = bitIndex & 7;

				var mask = ArrayOfInt64.Mask(length);

				mask <<= digit;
				var datal = (long)data << digit;

				// The fast path needs eight bytes from index inside the array and little-endian
				// order, so byte index is the long's lowest byte; the field is at most 39 bits
				// from bit 0 of that byte, so it fits.
				if (index <= this._f_data.Length - sizeof(long) && BitConverter.IsLittleEndian)
				{
					fixed (byte* fp = this._f_data)
					{
						var fpl = (long*)(fp + index);

						*fpl = (*fpl & (~mask)) | (datal & mask);
					}
				}
				else
				{
					var big_data = 0L;
					var max = Math.Min(_data.Count, (bitIndex + length + 8 - 1) / 8);

					for (int i = max - 1; i >= index; i--)
					{
						big_data <<= 8;
						big_data |= _data[i];
					}

					datal = (big_data & (~mask)) | (datal & mask);

					for (int i = index; i < max; i++)
					{
						_data[i] = (byte)(datal & 0xFF);
						datal >>= 8;
					}
				}
			}
		}

		public partial class ArrayOfInt32 : BitVector, IComposite<int[]>
		{
			/// <summary>
			/// 32-bit word storage, with bit i at bit i % 32 of word i / 32. Mask gives the low
			/// length bits of an int: Mask(5) is 0x1F, and 32 or more gives -1, all bits set.
			/// </summary>
			internal static int Mask(int length)
			{
				if (length < __value_bit)
				{
					return unchecked(~(-1 << length));
				}
				else
				{
					return -1;
				}
			}



			public int[] CompositeBase
			{
				get
				{
					return this._data;
				}
			}

			/// <summary>
			/// Allocates bitLength / 32 words, rounded up; 40 bits give 2 words with (32 - 8) &amp;
			/// 31 = 24 unused, while 64 gives 0. Subtraction binds tighter than &amp;, so the &amp;
			/// 31 applies to the difference.
			/// </summary>
			public ArrayOfInt32(int bitLength) : this(new int[(bitLength + 32 - 1) / 32])
			{
				_ignore_length = __value_bit - (bitLength & __value_index_mask) & __value_index_mask;
			}

			/// <summary>
			/// Wraps the caller's array without copying; it must hold at least one word and fewer
			/// than 67,108,863.
			/// </summary>
			public ArrayOfInt32(int[] data)
			{
				// Scratch buffer shared by every GetBytes enumeration of this vector: each word is
				// written into it and its bytes are yielded from it, so one enumeration should
				// finish before another on the same vector starts.
				_bytes = new byte[4];

				Checker.ArgumentNotNull(data, 1, null);
				Checker.ArgumentTrue(data.Length > 0, 1, null);
				Checker.ArgumentTrue(data.Length < 67108863, 1, null);

				_data = data;
				_ignore_length = 0;
			}

			/// <summary>
			/// 40 bits in 2 words: 64 - 24 = 40.
			/// </summary>
			protected override sealed int CountImpl()
			{
				return (_data.Length * __value_bit) - _ignore_length;
			}

			protected override sealed bool GetImpl(int index)
			{
				var bit = (_data[index / __value_bit] >> (index & __value_index_mask)) & 1;

				return bit == 1;
			}

			protected override sealed void SetImpl(int index, bool value)
			{
				var digit = 1 << (index & __value_index_mask);

				if (value)
				{
					_data[index / __value_bit] |= digit;
				}
				else
				{
					_data[index / __value_bit] &= ~digit;
				}
			}

			protected override sealed IEnumerable GetBaseCollection()
			{
				return this._data;
			}

			/// <summary>
			/// Clears the unused high bits of the last word so that comparisons see only real bits.
			/// </summary>
			internal void Set0()
			{
				if (_ignore_length != 0)
				{
					_data[_data.Length - 1] &= Mask(__value_bit - _ignore_length);
				}
			}

			/// <summary>
			/// Fast path when both are 32-bit word arrays; other storage falls back to the
			/// byte-wise comparison. Set0 clears the padding of both vectors in place before the
			/// words are compared.
			/// </summary>
			public override sealed int CompareTo(BitVector other)
			{
				var other_array = other as ArrayOfInt32;

				if (other_array == null)
				{
					return base.CompareTo(other);
				}

				this.Set0();
				other_array.Set0();

				var this_length = this._data.Length;
				var other_length = other_array._data.Length;
				int i;

				// The longer vector's extra high words must all be zero for the values to be
				// equal; when none is set, the for loop leaves i at the shorter length minus one,
				// where the common words begin.
				if (this_length > other_length)
				{
					for (i = this_length - 1; i >= other_length; i--)
					{
						if (this._data[i] != 0)
						{
							return 1;
						}
					}
				}
				else if (other_length > this_length)
				{
					for (i = other_length - 1; i >= this_length; i--)
					{
						if (other_array._data[i] != 0)
						{
							return -1;
						}
					}
				}
				else
				{
					i = this_length - 1;
				}

				for (; i >= 0; i--)
				{
					// The words are compared as unsigned, so a word with its top bit set compares
					// as larger.
					var result = ((uint)this._data[i]).CompareTo((uint)other_array._data[i]);

					if (result != 0)
					{
						return result;
					}
				}

				return 0;
			}

			/// <summary>
			/// Writes up to 32 bits, clamped to the bits that remain; a field that starts inside a
			/// word may spill into the next word.
			/// </summary>
			public override sealed void SetInt(int bitIndex, int bitLength, int data)
			{
				var length = Math.Min(__value_bit, Math.Min(bitLength, this.CountImpl() - bitIndex));

				if (length <= 0 || bitIndex < 0)
				{
					return;
				}

				var index = bitIndex >> 5;
				var digit = bitIndex & __value_index_mask;

				var mask = Mask(length);

				// A word-aligned field touches only one word.
				if (digit == 0)
				{
					this._data[index] = (this._data[index] & (~mask)) | (data & mask);
				}
				else
				{
					// The top length + digit - 32 bits go into the next word. For bitIndex 40 and
					// length 30, digit is 8, so 6 bits of data >> 24 land in word 2, and the low
					// 24 bits of data fill bits 8 to 31 of word 1. The arithmetic shift brings in
					// sign bits, but mask2 drops them.
					if (index + 1 < this._data.Length && length + digit > __value_bit)
					{
						var mask2 = Mask(length + digit - __value_bit);
						var data2 = data >> (__value_bit - digit);

						this._data[index + 1] = (this._data[index + 1] & (~mask2)) | (data2 & mask2);
					}

					// The left shift drops the spilled bits from this word's update.
					data <<= digit;
					mask <<= digit;

					this._data[index] = (this._data[index] & (~mask)) | (data & mask);
				}
			}

			/// <summary>
			/// Reads up to 32 bits; an unaligned field joins this word with the next one.
			/// </summary>
			public override sealed int GetInt(int bitIndex, int bitLength)
			{
				var length = Math.Min(__value_bit, Math.Min(bitLength, this.CountImpl() - bitIndex));

				if (length <= 0 || bitIndex < 0)
				{
					return 0;
				}

				var index = bitIndex >> 5;
				var digit = bitIndex & __value_index_mask;

				var mask = Mask(length);

				if (digit == 0)
				{
					return this._data[index] & mask;
				}
				else
				{
					// Past the last word, the missing high bits read as 0.
					var next_data = index + 1 < this._data.Length ? this._data[index + 1] : 0;

					return BitLogic.BitLoShift(next_data, this._data[index], digit) & mask;
				}
			}

			public override sealed int MaxOneBitIndex()
			{
				for (var i = this._data.Length - 1; i >= 0; i--)
				{
					if (this._data[i] != 0)
					{
						var result = BitLogic.Log2(this._data[i]) + (i * __value_bit);

						return result;
					}
				}

				return -1;
			}

			/// <summary>
			/// Pairs 32-bit words into longs, low word first; l_mask stops the low word's sign from
			/// filling the high half. An odd last word is yielded alone, masked to its used bits.
			/// </summary>
			public override sealed IEnumerable<long> GetInt64()
			{
				var max = this._data.Length & -2;

				var l_mask = ArrayOfInt64.Mask(__value_bit);
				var h_mask = l_mask << __value_bit;

				for (int i = 0; i < max; i += 2)
				{
					var h = ((long)_data[i + 1] << __value_bit) & h_mask;
					var l = (long)_data[i] & l_mask;

					yield return h | l;
				}

				if ((this._data.Length & 1) == 1)
				{
					yield return this._data[this._data.Length - 1] & ArrayOfInt64.Mask(__value_bit - _ignore_length);
				}
			}

			/// <summary>
			/// Returns the backing array itself, unused bits included.
			/// </summary>
			public override sealed IEnumerable<int> GetInt32()
			{
				return this._data;
			}

			public override sealed IEnumerable<byte> GetBytes(bool startsWithLower, int skipBit, int takeBit)
			{
				var count = this.CountImpl();
				takeBit = Math.Min(takeBit, count - skipBit);

				if (takeBit <= 0)
				{
					return Enumerable.Empty<byte>();
				}
				else
				{
					int start;
					int end;

					if (startsWithLower)
					{
						start = skipBit;
						end = start + (takeBit - 1);
					}
					else
					{
						start = (count - 1) - skipBit;
						end = start - (takeBit - 1);
					}

					if (start <= end)
					{
						return GetBytesCoreFromLower(start, end);
					}
					else
					{
						return GetBytesCoreFromHigher(start, end);
					}
				}
			}

			/// <summary>
			/// Ascending byte enumeration over 32-bit words, with the same range arithmetic as the
			/// byte storage. For start 0 and end 39, last_bit_length is 8: word 0 gives four bytes,
			/// and one masked byte of word 1 follows.
			/// </summary>
			private IEnumerable<byte> GetBytesCoreFromLower(int start, int end)
			{
				var lo_shift = start & __value_index_mask;
				var start_i = start >> 5;
				var end_i = end >> 5;

				var last_bit_length = ((end & __value_index_mask) + 1) - lo_shift;

				if (last_bit_length < 0)
				{
					last_bit_length += __value_bit;
					end_i--;
				}

				var middle = this._data[start_i];

				for (int i = start_i + 1; i <= end_i; i++)
				{
					var higher = this._data[i];
					var current = BitLogic.BitLoShift(higher, middle, lo_shift);

					// The out arguments are bound in the reverse order of GetBytesCoreFromHigher,
					// so iterating _bytes from index 0 yields a word's bytes in opposite orders in
					// the two directions.
					BitLogic.GetBytes(current, out _bytes[3], out _bytes[2], out _bytes[1], out _bytes[0]);

					foreach (var item in _bytes)
					{
						yield return item;
					}

					middle = higher;
				}

				if (last_bit_length > 0)
				{
					var mask = Mask(last_bit_length);

					if (lo_shift + last_bit_length > __value_bit)
					{
						var higher = this._data[end_i + 1];
						var data = BitLogic.BitLoShift(higher, middle, lo_shift) & mask;

						BitLogic.GetBytes(data, out _bytes[3], out _bytes[2], out _bytes[1], out _bytes[0]);

						// Only the bytes that hold bits are yielded, (last_bit_length + 7) / 8 of
						// them from the front of _bytes; 12 bits give 2.
						var count = (last_bit_length + 8 - 1) / 8;

						for (int i = 0; i < count; i++)
						{
							yield return _bytes[i]; ;
						}
					}
					else
					{
						var data = (middle >> lo_shift) & mask;

						BitLogic.GetBytes(data, out _bytes[3], out _bytes[2], out _bytes[1], out _bytes[0]);

						var count = (last_bit_length + 8 - 1) / 8;

						for (int i = 0; i < count; i++)
						{
							yield return _bytes[i]; ;
						}
					}
				}
			}

			/// <summary>
			/// Descending byte enumeration over 32-bit words, aligned to end; the first word
			/// yielded is the partial top one.
			/// </summary>
			private IEnumerable<byte> GetBytesCoreFromHigher(int start, int end)
			{
				var lo_shift = end & __value_index_mask;
				var start_i = start >> 5;
				var end_i = end >> 5;

				var higher = this._data[start_i];
				var first_bit_length = ((start & __value_index_mask) + 1) - lo_shift;

				if (first_bit_length < 0)
				{
					first_bit_length += __value_bit;
					start_i--;
				}

				if (first_bit_length > 0)
				{
					var mask = Mask(first_bit_length);
					var data = BitLogic.BitLoShift(higher, this._data[start_i], lo_shift) & mask;

					BitLogic.GetBytes(data, out _bytes[0], out _bytes[1], out _bytes[2], out _bytes[3]);

					// The partial top word yields only the last (first_bit_length + 7) / 8 entries
					// of _bytes; for 12 bits, those are indexes 2 and 3.
					var count = _bytes.Length - ((first_bit_length + 8 - 1) / 8);

					for (int i = count; i < _bytes.Length; i++)
					{
						yield return _bytes[i]; ;
					}
				}

				higher = this._data[start_i];

				for (int i = start_i - 1; i >= end_i; i--)
				{
					var lower = this._data[i];
					var current = BitLogic.BitLoShift(higher, lower, lo_shift);

					BitLogic.GetBytes(current, out _bytes[0], out _bytes[1], out _bytes[2], out _bytes[3]);

					foreach (var item in _bytes)
					{
						yield return item;
					}

					higher = lower;
				}
			}
		}

		public partial class ArrayOfInt64 : BitVector, IComposite<long[]>
		{
			/// <summary>
			/// 64-bit word storage with the same layout as ArrayOfInt32. Mask gives the low length
			/// bits of a long, or -1 for 64 or more; the byte storages' SetInt also uses it.
			/// </summary>
			internal static long Mask(int length)
			{
				if (length < __value_bit)
				{
					return ~(-1L << length);
				}
				else
				{
					return -1L;
				}
			}

			public long[] CompositeBase
			{
				get
				{
					return this._data;
				}
			}

			/// <summary>
			/// Allocates bitLength / 64 words, rounded up; 40 bits give one word with (64 - 40)
			/// &amp; 63 = 24 unused.
			/// </summary>
			public ArrayOfInt64(int bitLength) : this(new long[(bitLength + 64 - 1) / 64])
			{
				_ignore_length = __value_bit - (bitLength & __value_index_mask) & __value_index_mask;
			}

			/// <summary>
			/// Wraps the caller's array without copying; it must hold at least one word and fewer
			/// than 33,554,431.
			/// </summary>
			public ArrayOfInt64(long[] data)
			{
				_bytes = new byte[8];

				Checker.ArgumentNotNull(data, 1, null);
				Checker.ArgumentTrue(data.Length > 0, 1, null);
				Checker.ArgumentTrue(data.Length < 33554431, 1, null);

				_data = data;
				_ignore_length = 0;
			}

			protected override sealed int CountImpl()
			{
				return (_data.Length * __value_bit) - _ignore_length;
			}

			protected override sealed bool GetImpl(int index)
			{
				var bit = (_data[index / __value_bit] >> (index & __value_index_mask)) & 1;

				return bit == 1;
			}

			protected override sealed void SetImpl(int index, bool value)
			{
				var digit = 1L << (index & __value_index_mask);

				if (value)
				{
					_data[index / __value_bit] |= digit;
				}
				else
				{
					_data[index / __value_bit] &= ~digit;
				}
			}

			protected override sealed IEnumerable GetBaseCollection()
			{
				return this._data;
			}

			internal void Set0()
			{
				if (_ignore_length != 0)
				{
					_data[_data.Length - 1] = _data[_data.Length - 1] & Mask(__value_bit - _ignore_length);
				}
			}

			/// <summary>
			/// Same fast path as ArrayOfInt32.CompareTo, for two 64-bit arrays: padding on both is
			/// cleared in place, and words are compared from the top as unsigned.
			/// </summary>
			public override sealed int CompareTo(BitVector other)
			{
				var other_array = other as ArrayOfInt64;

				if (other_array == null)
				{
					return base.CompareTo(other);
				}

				this.Set0();
				other_array.Set0();

				var this_length = this._data.Length;
				var other_length = other_array._data.Length;
				int i;

				if (this_length > other_length)
				{
					for (i = this_length - 1; i >= other_length; i--)
					{
						if (this._data[i] != 0)
						{
							return 1;
						}
					}
				}
				else if (other_length > this_length)
				{
					for (i = other_length - 1; i >= this_length; i--)
					{
						if (other_array._data[i] != 0)
						{
							return -1;
						}
					}
				}
				else
				{
					i = this_length - 1;
				}

				for (; i >= 0; i--)
				{
					var result = ((ulong)this._data[i]).CompareTo((ulong)other_array._data[i]);

					if (result != 0)
					{
						return result;
					}
				}

				return 0;
			}

			/// <summary>
			/// Writes up to 32 bits into the word holding bitIndex and, when the field passes bit
			/// 63, the rest into the next word. That word always exists, because length is clamped
			/// to the bits below Count.
			/// </summary>
			public override sealed void SetInt(int bitIndex, int bitLength, int data)
			{
				var length = Math.Min(32, Math.Min(bitLength, this.CountImpl() - bitIndex));

				if (length <= 0 || bitIndex < 0)
				{
					return;
				}

				var index = bitIndex >> 6;
				var digit = bitIndex & __value_index_mask;

				var mask = Mask(length);
				var mask1 = mask << digit;
				var data1 = (long)data << digit;

				this._data[index] = (this._data[index] & (~mask1)) | (data1 & mask1);

				// For bitIndex 60 and length 10, bits 60 to 63 of word 0 take data's low 4 bits,
				// and data >> 4, masked to 6 bits, fills the bottom of word 1.
				if (digit + length > __value_bit)
				{
					var mask2 = Mask(digit + length - __value_bit);
					var data2 = (long)data >> (__value_bit - digit);

					this._data[index + 1] = (this._data[index + 1] & (~mask2)) | (data2 & mask2);
				}
			}

			public override sealed int GetInt(int bitIndex, int bitLength)
			{
				var length = Math.Min(32, Math.Min(bitLength, this.CountImpl() - bitIndex));

				if (length <= 0 || bitIndex < 0)
				{
					return 0;
				}

				var index = bitIndex >> 6;
				var digit = bitIndex & __value_index_mask;
				var mask = Mask(length);

				// A field that crosses the word boundary joins this word with the next through
				// BitLoShift; otherwise a shift and a mask are enough.
				if (digit + length > (__value_bit))
				{
					return (int)(BitLogic.BitLoShift(this._data[index + 1], this._data[index], digit) & mask);
				}
				else
				{
					return (int)((this._data[index] >> digit) & mask);
				}
			}

			public override sealed int MaxOneBitIndex()
			{
				for (var i = this._data.Length - 1; i >= 0; i--)
				{
					if (this._data[i] != 0)
					{
						var result = BitLogic.Log2(this._data[i]) + (i * __value_bit);

						return result;
					}
				}

				return -1;
			}

			public override sealed IEnumerable<long> GetInt64()
			{
				return this._data;
			}

			/// <summary>
			/// Splits each long into its low 32 bits, then its high 32 bits; the last word's high
			/// half is yielded only when fewer than 32 of its bits are unused, so 40 bits give two
			/// ints and a 20-bit vector gives one.
			/// </summary>
			public override sealed IEnumerable<int> GetInt32()
			{
				var last = this._data.Length - 1;

				int h, l;

				for (int i = 0; i < last; i++)
				{
					BitLogic.GetInt32s(this._data[i], out h, out l);

					yield return l;
					yield return h;
				}

				BitLogic.GetInt32s(this._data[last], out h, out l);

				yield return l;

				if (_ignore_length < 32)
				{
					yield return h;
				}
			}

			/// <summary>
			/// Same range arithmetic as the other storages, with 8-byte words.
			/// </summary>
			public override sealed IEnumerable<byte> GetBytes(bool startsWithLower, int skipBit, int takeBit)
			{
				var count = this.CountImpl();
				takeBit = Math.Min(takeBit, count - skipBit);

				if (takeBit <= 0)
				{
					return Enumerable.Empty<byte>();
				}
				else
				{
					int start;
					int end;

					if (startsWithLower)
					{
						start = skipBit;
						end = start + (takeBit - 1);
					}
					else
					{
						start = (count - 1) - skipBit;
						end = start - (takeBit - 1);
					}

					if (start <= end)
					{
						return GetBytesCoreFromLower(start, end);
					}
					else
					{
						return GetBytesCoreFromHigher(start, end);
					}
				}
			}

			private IEnumerable<byte> GetBytesCoreFromLower(int start, int end)
			{
				var lo_shift = start & __value_index_mask;
				var start_i = start >> 6;
				var end_i = end >> 6;

				var last_bit_length = ((end & __value_index_mask) + 1) - lo_shift;

				if (last_bit_length < 0)
				{
					last_bit_length += __value_bit;
					end_i--;
				}

				var middle = this._data[start_i];

				for (int i = start_i + 1; i <= end_i; i++)
				{
					var higher = this._data[i];
					var current = BitLogic.BitLoShift(higher, middle, lo_shift);

					// Out arguments are bound in the reverse order of GetBytesCoreFromHigher, as
					// in ArrayOfInt32, so the two directions yield a word's eight bytes in
					// opposite orders.
					BitLogic.GetBytes(current, out _bytes[7], out _bytes[6], out _bytes[5], out _bytes[4], out _bytes[3], out _bytes[2], out _bytes[1], out _bytes[0]);

					foreach (var item in _bytes)
					{
						yield return item;
					}

					middle = higher;
				}

				if (last_bit_length > 0)
				{
					var mask = Mask(last_bit_length);

					if (lo_shift + last_bit_length > __value_bit)
					{
						var higher = this._data[end_i + 1];
						var data = BitLogic.BitLoShift(higher, middle, lo_shift) & mask;

						BitLogic.GetBytes(data, out _bytes[7], out _bytes[6], out _bytes[5], out _bytes[4], out _bytes[3], out _bytes[2], out _bytes[1], out _bytes[0]);

						var count = (last_bit_length + 8 - 1) / 8;

						for (int i = 0; i < count; i++)
						{
							yield return _bytes[i]; ;
						}
					}
					else
					{
						var data = (middle >> lo_shift) & mask;

						BitLogic.GetBytes(data, out _bytes[7], out _bytes[6], out _bytes[5], out _bytes[4], out _bytes[3], out _bytes[2], out _bytes[1], out _bytes[0]);

						var count = (last_bit_length + 8 - 1) / 8;

						for (int i = 0; i < count; i++)
						{
							yield return _bytes[i]; ;
						}
					}
				}
			}

			/// <summary>
			/// Descending enumeration over 64-bit words aligned to end; the partial top word yields
			/// only its last (first_bit_length + 7) / 8 bytes.
			/// </summary>
			private IEnumerable<byte> GetBytesCoreFromHigher(int start, int end)
			{
				var lo_shift = end & __value_index_mask;
				var start_i = start >> 6;
				var end_i = end >> 6;

				var higher = this._data[start_i];
				var first_bit_length = ((start & __value_index_mask) + 1) - lo_shift;

				if (first_bit_length < 0)
				{
					first_bit_length += __value_bit;
					start_i--;
				}

				if (first_bit_length > 0)
				{
					var mask = Mask(first_bit_length);
					var data = BitLogic.BitLoShift(higher, this._data[start_i], lo_shift) & mask;

					BitLogic.GetBytes(data, out _bytes[0], out _bytes[1], out _bytes[2], out _bytes[3], out _bytes[4], out _bytes[5], out _bytes[6], out _bytes[7]);

					var count = _bytes.Length - ((first_bit_length + 8 - 1) / 8);

					for (int i = count; i < _bytes.Length; i++)
					{
						yield return _bytes[i]; ;
					}
				}

				higher = this._data[start_i];

				for (int i = start_i - 1; i >= end_i; i--)
				{
					var lower = this._data[i];
					var current = BitLogic.BitLoShift(higher, lower, lo_shift);

					BitLogic.GetBytes(current, out _bytes[0], out _bytes[1], out _bytes[2], out _bytes[3], out _bytes[4], out _bytes[5], out _bytes[6], out _bytes[7]);

					foreach (var item in _bytes)
					{
						yield return item;
					}

					higher = lower;
				}
			}
		}
	}

	partial class BitVector
	{
		/// <summary>
		/// The bits from skipBit, takeBit of them, packed into bytes; startsWithLower puts the low
		/// bits first.
		/// </summary>
		public abstract IEnumerable<byte> GetBytes(bool startsWithLower, int skipBit, int takeBit);

		/// <summary>
		/// bitLength bits (at most 32) read from bitIndex as an integer.
		/// </summary>
		public abstract int GetInt(int bitIndex, int bitLength);

		/// <summary>
		/// Writes the low bitLength bits (at most 32) of data from bitIndex.
		/// </summary>
		public abstract void SetInt(int bitIndex, int bitLength, int data);

		/// <summary>
		/// The index of the highest set bit, or -1 when no bit is set.
		/// </summary>
		public abstract int MaxOneBitIndex();

		/// <summary>
		/// The bits as 32-bit words from the lowest.
		/// </summary>
		public abstract IEnumerable<int> GetInt32();

		/// <summary>
		/// The bits as 64-bit words from the lowest.
		/// </summary>
		public abstract IEnumerable<long> GetInt64();

		partial class PartOfByteArray
		{
			/// <summary>
			/// Input bytes shared by a window and all its clones.
			/// </summary>
			private readonly byte[] _base_array;
			/// <summary>
			/// First byte of the window.
			/// </summary>
			private int _start_index;
			/// <summary>
			/// Window length in bytes; the vector's Count is eight times this.
			/// </summary>
			private int _count_index;
		}

		partial class ListOfByteCore
		{
			/// <summary>
			/// The bytes holding the bits, lowest first.
			/// </summary>
			internal abstract IList<byte> _data { get; }

			/// <summary>
			/// The count of unused high bits in the last byte.
			/// </summary>
			internal abstract int _ignore_length { get; }
		}

		partial class ListOfByte
		{
			private readonly List<byte> _f_data;
			/// <summary>
			/// Unused high bits of the last byte, from 0 to 7, updated by Append and reset by
			/// Clear.
			/// </summary>
			private int _f_ignore_length;
		}

		partial class ArrayOfByte
		{
			private readonly byte[] _f_data;
			/// <summary>
			/// Unused high bits of the last byte, set once by the constructor.
			/// </summary>
			private int _f_ignore_length;

			/// <summary>
			/// Same byte-wise little-endian read as ListOfByte.GetInt.
			/// </summary>
			public override sealed int GetInt(int bitIndex, int bitLength)
			{
				var length = Math.Min(32, Math.Min(bitLength, this.CountImpl() - bitIndex));

				if (length <= 0 || bitIndex < 0)
				{
					return 0;
				}

				var i = 0;
				var result = 0;

				foreach (var b in this.GetBytes(true, bitIndex, length))
				{
					result |= b << (8 * i);

					i++;
				}

				return result;
			}
		}

		partial class ArrayOfInt32
		{
			/// <summary>
			/// Bits per word; the mask below, 31, picks a bit's position within a word.
			/// </summary>
			private const int __value_bit = 32;
			private const int __value_index_mask = __value_bit - 1;
			private readonly int[] _data;
			/// <summary>
			/// Unused high bits of the last word, fixed at construction.
			/// </summary>
			private readonly int _ignore_length;
			private readonly byte[] _bytes;
		}

		partial class ArrayOfInt64
		{
			/// <summary>
			/// Bits per word; the mask below, 63, picks a bit's position within a word.
			/// </summary>
			private const int __value_bit = 64;
			private const int __value_index_mask = __value_bit - 1;
			private readonly long[] _data;
			private readonly int _ignore_length;
			/// <summary>
			/// Eight-byte scratch buffer reused by every GetBytes enumeration of this vector.
			/// </summary>
			private readonly byte[] _bytes;
		}
	}
}
