/*
 * Converts text to UTF-16, allocates and links XML attributes and nodes from 32768-byte memory
 * pages, and scans markup while reporting errors through the parser. It also sets up and frees
 * documents, keeps reference counts and locks for request, stream and download handlers, wraps
 * GCHandles, and implements a vector of buffer pointers. Every structure is read and written as
 * 32-bit words at fixed byte offsets, and the offsets used here must match between the methods
 * that share a structure. A document must be built by ResetDocumentState before its allocator
 * hands out nodes. A download handler moves its pending buffers through the pointer vector into
 * its file before the file is closed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal partial class Module1
{
	/// <summary>
	/// Adds to result the number of UTF-16 units that size byte-swapped UTF-32 values need: one for
	/// a value below 0x10000, two otherwise. For example, stored values 0x41000000 and 0x00F60100
	/// swap to 0x41 and 0x1F600 and add 1 + 2 = 3. The counter argument is not read.
	/// </summary>
	internal static unsafe uint CountUtf16FromUtf32Swapped(uint* data, uint size, uint result, pugi.impl.utf16_counter counter)
	{
		while (size != 0U)
		{
			// The stored value has the opposite byte order, so it is swapped before the range
			// test.
			uint ch = Module1.SwapBytes32(*data);
			if (ch < 65536U)
			{
				result = Module1.IncrementCounter(result, ch);
				data += 1;
				size -= 1U;
			}
			else
			{
				result = Module1.AddSurrogatePairCount(result, ch);
				data += 1;
				size -= 1U;
			}
		}
		return result;
	}

	/// <summary>
	/// Reverses the four bytes, so 0x11223344 becomes 0x44332211.
	/// </summary>
	internal static uint SwapBytes32(uint value)
	{
		return (value & 255U) << 24 | (value & 65280U) << 8 | (value & 16711680U) >> 8 | value >> 24;
	}

	/// <summary>
	/// Writes the units counted by CountUtf16FromUtf32Swapped for the same input and returns the
	/// position after the last one. The caller must supply room for that count. The writer argument
	/// is not read.
	/// </summary>
	internal static unsafe ushort* WriteUtf16FromUtf32Swapped(uint* data, uint size, ushort* result, pugi.impl.utf16_writer writer)
	{
		while (size != 0U)
		{
			uint ch = Module1.SwapBytes32(*data);
			if (ch < 65536U)
			{
				result = Module1.WriteUtf16Unit(result, ch);
				data += 1;
				size -= 1U;
			}
			else
			{
				result = Module1.WriteUtf16Surrogates(result, ch);
				data += 1;
				size -= 1U;
			}
		}
		return result;
	}

	/// <summary>
	/// ch is ignored, and each call counts exactly one unit.
	/// </summary>
	internal static uint IncrementCounter(uint result, uint ch)
	{
		return result + 1U;
	}

	/// <summary>
	/// Counts the two units of a surrogate pair.
	/// </summary>
	internal static uint AddSurrogatePairCount(uint result, uint ch)
	{
		return result + 2U;
	}

	/// <summary>
	/// Counts one unit per input byte, so the result is the starting result plus size. This is the
	/// number of units WriteUtf16FromBytes writes for the same bytes.
	/// </summary>
	internal static unsafe uint CountUtf16FromUtf8(byte* data, uint size, uint result, pugi.impl.utf16_counter counter)
	{
		while (size != 0U)
		{
			result = Module1.IncrementCounter(result, *data);
			data += 1;
			size -= 1U;
		}
		return result;
	}

	/// <summary>
	/// Widens each byte to one unit, so byte 0xE9 becomes unit 0x00E9. Returns the position after
	/// the last unit.
	/// </summary>
	internal static unsafe ushort* WriteUtf16FromBytes(byte* data, uint size, ushort* result, pugi.impl.utf16_writer writer)
	{
		while (size != 0U)
		{
			result = Module1.WriteUtf16Unit(result, *data);
			data += 1;
			size -= 1U;
		}
		return result;
	}

	/// <summary>
	/// Skips at most one leading U+FEFF. s must point to at least one readable char.
	/// </summary>
	internal static unsafe char* SkipUtf16ByteOrderMark(char* s)
	{
		uint byteOrderMark = 65279U;
		char* result;
		if (*s == (char)byteOrderMark)
		{
			result = s + 1;
		}
		else
		{
			result = s;
		}
		return result;
	}

	/// <summary>
	/// Only the low 16 bits of ch are stored, so callers pass values below 0x10000.
	/// </summary>
	internal static unsafe ushort* WriteUtf16Unit(ushort* result, uint ch)
	{
		*(short*)result = (short)ch;
		return result + 1;
	}

	/// <summary>
	/// Example: ch = 0x1F600 gives ch - 0x10000 = 0xF600. Shifting right by 10 gives high = 0x3D,
	/// written as 0xD83D. Masking with 0x3FF gives low = 0x200, written as 0xDE00.
	/// </summary>
	internal static unsafe ushort* WriteUtf16Surrogates(ushort* result, uint ch)
	{
		uint high = ch - 65536U >> 10;
		uint low = ch - 65536U & 1023U;
		*(short*)result = (short)(high + 55296U);
		*(short*)(result + 1) = (short)(low + 56320U);
		return result + 2;
	}

	/// <summary>
	/// One unit below 0x10000, otherwise a surrogate pair. Returns the position after what was
	/// written.
	/// </summary>
	internal static unsafe ushort* WriteUtf16Codepoint(ushort* result, uint ch)
	{
		ushort* written;
		if (ch < 65536U)
		{
			written = Module1.WriteUtf16Unit(result, ch);
		}
		else
		{
			written = Module1.WriteUtf16Surrogates(result, ch);
		}
		return written;
	}

	/// <summary>
	/// Word 0 records the owning page. The remaining four words are cleared, including the previous
	/// link at 12 and the next link at 16 used by AppendAttribute.
	/// </summary>
	internal static unsafe pugi.xml_attribute_struct* InitAttribute(pugi.xml_attribute_struct* attribute, pugi.impl.xml_memory_page* page)
	{
		*(int*)attribute = (int)page;
		*(int*)((byte*)attribute + 4) = 0;
		*(int*)((byte*)attribute + 8) = 0;
		*(int*)((byte*)attribute + 12) = 0;
		*(int*)((byte*)attribute + 16) = 0;
		return attribute;
	}

	/// <summary>
	/// The first attribute's previous link at 12 points at the last attribute, so appending needs
	/// no walk. The old last attribute's next link at 16 gets attr, attr's previous link gets the
	/// old last, and the first attribute's previous link gets attr. Example: with list [A] and
	/// A.prev = A, appending B sets A.next = B, B.prev = A and A.prev = B. On an empty list (node
	/// offset 28 zero), attr becomes first and its own previous.
	/// </summary>
	internal static unsafe void AppendAttribute(pugi.xml_attribute_struct* attr, pugi.xml_node_struct* node)
	{
		pugi.xml_attribute_struct* first = (pugi.xml_attribute_struct*)(*(int*)((byte*)node + 28));
		if (first != null)
		{
			pugi.xml_attribute_struct* prev_attribute_c = (pugi.xml_attribute_struct*)(*(int*)((byte*)first + 12));
			*(int*)((byte*)prev_attribute_c + 16) = (int)attr;
			*(int*)((byte*)attr + 12) = (int)prev_attribute_c;
			*(int*)((byte*)first + 12) = (int)attr;
		}
		else
		{
			*(int*)((byte*)node + 28) = (int)attr;
			*(int*)((byte*)attr + 12) = (int)attr;
		}
	}

	/// <summary>
	/// Returns null when the page allocation fails, leaving the node's list untouched. Otherwise
	/// returns the new, zeroed attribute already linked at the end of the list.
	/// </summary>
	internal static unsafe pugi.xml_attribute_struct* AppendNewAttribute(pugi.xml_node_struct* node, pugi.impl.xml_allocator* alloc)
	{
		pugi.xml_attribute_struct* result;
		if (!Module1.IsAllocationAllowed(alloc))
		{
			result = null;
		}
		else
		{
			pugi.xml_attribute_struct* attribute = Module1.AllocateAttribute(alloc);
			if (attribute == null)
			{
				result = null;
			}
			else
			{
				Module1.AppendAttribute(attribute, node);
				result = attribute;
			}
		}
		return result;
	}

	/// <summary>
	/// Word 0 is the gap's end pointer and word 4 its size in chars. Zero at 0 means no gap yet.
	/// </summary>
	internal static unsafe pugi.impl.gap* ResetGap(pugi.impl.gap* gap)
	{
		*(int*)gap = 0;
		*(int*)((byte*)gap + 4) = 0;
		return gap;
	}

	/// <summary>
	/// Removes count chars at s from the text in place. Chars lying between the previous gap end
	/// and s are first moved back by the accumulated size, which closes the old gap. Then s skips
	/// count chars, the gap end becomes the new s, and the size grows by count. Example: with an
	/// empty gap, s at index 5 and count 2, the result is s = 7, end = 7, size 2. A next call at
	/// index 10 with count 1 moves chars 7..9 to 5..7 and sets s = 11, end = 11, size 3.
	/// </summary>
	internal static unsafe void AdvanceGap(pugi.impl.gap* gap, char** s, uint count)
	{
		if (*(int*)gap != 0)
		{
			// The memmove length is the byte distance from the gap end to s.
			Module1.memmove((void*)(*(int*)gap - *(int*)((byte*)gap + 4) * 2), (void*)(*(int*)gap), (uint)(*(int*)s - *(int*)gap));
		}
		*(int*)s = *(int*)s + (int)count * 2;
		*(int*)gap = *(int*)s;
		*(int*)((byte*)gap + 4) = *(int*)((byte*)gap + 4) + (int)count;
	}

	/// <summary>
	/// Moves the chars from the gap end up to s back by the gap size and returns the new end of the
	/// compacted text. Continuing the example above with s at index 14, chars 11..13 move to 8..10
	/// and the result is index 11. With no gap, s is returned as is.
	/// </summary>
	internal static unsafe char* CommitGap(pugi.impl.gap* gap, char* s)
	{
		char* result;
		if (*(int*)gap != 0)
		{
			Module1.memmove((void*)(*(int*)gap - *(int*)((byte*)gap + 4) * 2), (void*)(*(int*)gap), (uint)((byte*)s - (byte*)(*(int*)gap)));
			result = (char*)((byte*)s - *(int*)((byte*)gap + 4) * 2);
		}
		else
		{
			result = s;
		}
		return result;
	}

	/// <summary>
	/// s points at "&lt;![", which is skipped. Each nested "&lt;![" raises depth and each "]]&gt;"
	/// lowers it. The "]]&gt;" met at depth zero ends the section, and the position after it is
	/// returned. For example, "&lt;![A&lt;![B]]&gt;]]&gt;x" returns a pointer at x. If the
	/// terminator comes first, the position goes to parser offset 12, error code 9 goes to offset
	/// 16, and null is returned.
	/// </summary>
	internal static unsafe char* SkipCdataSection(pugi.impl.xml_parser* parser, char* s)
	{
		uint depth = 0U;
		s += 3;
		while (*s != '\0')
		{
			if (*s == '<' && *(s + 1) == '!' && *(s + 2) == '[')
			{
				s += 3;
				depth += 1U;
			}
			else if (*s == ']' && *(s + 1) == ']' && *(s + 2) == '>')
			{
				s += 3;
				if (depth == 0U)
				{
					return s;
				}
				depth -= 1U;
			}
			else
			{
				s += 1;
			}
		}
		*(int*)((byte*)parser + 12) = (int)s;
		*(int*)((byte*)parser + 16) = 9;
		return null;
	}

	/// <summary>
	/// Skips one quoted string, "&lt;?...?&gt;" or "&lt;!--...--&gt;" and returns the char after
	/// its closing sequence. Any other start, or text that ends before the closing sequence, stores
	/// the position and error code 9 in the parser and returns null.
	/// </summary>
	internal static unsafe char* SkipMarkupToken(pugi.impl.xml_parser* parser, char* s)
	{
		char* result;
		if (*s == '"' || *s == '\'')
		{
			char quote = *s;
			// Stops at the matching quote, so the other quote kind may appear inside.
			for (s += 1; *s != '\0' && *s != quote; s += 1)
			{
			}
			if (*s == '\0')
			{
				*(int*)((byte*)parser + 12) = (int)s;
				*(int*)((byte*)parser + 16) = 9;
				result = null;
			}
			else
			{
				result = s + 1;
			}
		}
		else if (*s == '<' && *(s + 1) == '?')
		{
			// Stops at "?>" or at the terminator.
			for (s += 2; *s != '\0' && (*s != '?' || *(s + 1) != '>'); s += 1)
			{
			}
			if (*s == '\0')
			{
				*(int*)((byte*)parser + 12) = (int)s;
				*(int*)((byte*)parser + 16) = 9;
				result = null;
			}
			else
			{
				result = s + 2;
			}
		}
		else if (*s == '<' && *(s + 1) == '!' && *(s + 2) == '-' && *(s + 3) == '-')
		{
			// Stops at "-->" or at the terminator.
			for (s += 4; *s != '\0' && (*s != '-' || *(s + 1) != '-' || *(s + 2) != '>'); s += 1)
			{
			}
			if (*s == '\0')
			{
				*(int*)((byte*)parser + 12) = (int)s;
				*(int*)((byte*)parser + 16) = 9;
				result = null;
			}
			else
			{
				result = s + 3;
			}
		}
		else
		{
			*(int*)((byte*)parser + 12) = (int)s;
			*(int*)((byte*)parser + 16) = 9;
			result = null;
		}
		return result;
	}

	/// <summary>
	/// Starts past "&lt;!" and returns a pointer at the '&gt;' that closes the declaration, without
	/// stepping over it. Each nested "&lt;!" raises depth, and each '&gt;' met at positive depth
	/// lowers it. Sections, quotes, processing instructions and comments are skipped whole, so a
	/// '&gt;' inside them does not count. Example: in "&lt;!A &lt;!B&gt; C&gt;", "&lt;!B" raises
	/// depth to 1, its '&gt;' lowers it to 0, and the final '&gt;' is returned.
	/// </summary>
	internal static unsafe char* ScanTagEnd(pugi.impl.xml_parser* parser, char* s, [MarshalAs(UnmanagedType.U2)] char endch)
	{
		uint depth = 0U;
		s += 2;
		while (*s != '\0')
		{
			// A third char of '-' sends "<!-" to SkipMarkupToken as a comment instead of counting
			// it as nesting.
			if (*s == '<' && *(s + 1) == '!' && *(s + 2) != '-')
			{
				if (*(s + 2) == '[')
				{
					s = Module1.SkipCdataSection(parser, s);
					if (s == null)
					{
						return s;
					}
				}
				else
				{
					s += 2;
					depth += 1U;
				}
			}
			else if (*s == '<' || *s == '"' || *s == '\'')
			{
				// Null from SkipMarkupToken already carries the error position and code, so it is
				// passed straight up.
				s = Module1.SkipMarkupToken(parser, s);
				if (s == null)
				{
					return s;
				}
			}
			else
			{
				if (*s == '>')
				{
					if (depth == 0U)
					{
						return s;
					}
					depth -= 1U;
				}
				s += 1;
			}
		}
		// The text ended without a closing '>'. The end pointer is returned only when depth is
		// zero and endch is '>'; any other case records error 9 and returns null.
		if (depth != 0U || endch != '>')
		{
			*(int*)((byte*)parser + 12) = (int)s;
			*(int*)((byte*)parser + 16) = 9;
			s = null;
		}
		return s;
	}

	/// <summary>
	/// Returns true for every allocator, so the null checks in AppendNewAttribute and AppendNewNode
	/// react only to a failed page allocation.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsAllocationAllowed(pugi.impl.xml_allocator* allocator)
	{
		return true;
	}

	/// <summary>
	/// Null comes back when malloc fails.
	/// </summary>
	internal static unsafe void* AllocateMemory(uint size)
	{
		return malloc(size);
	}

	/// <summary>
	/// Bump allocation. Allocator word 0 is the current page and word 4 the bytes used in its data
	/// area, which starts 20 bytes into the page. A request that fits returns page + 20 + used and
	/// adds size to used. For example, with used at 32760 and size 20, the sum 32780 exceeds 32768,
	/// so AllocateOutOfPage is used. out_page receives the page the memory came from.
	/// </summary>
	internal static unsafe void* AllocateFromPage(pugi.impl.xml_allocator* allocator, uint size, pugi.impl.xml_memory_page** out_page)
	{
		void* result;
		if ((uint)(*(int*)((byte*)allocator + 4) + (int)size) > 32768U)
		{
			result = Module1.AllocateOutOfPage(allocator, size, out_page);
		}
		else
		{
			void* memory = (void*)(*(int*)allocator + 20 + *(int*)((byte*)allocator + 4));
			*(int*)((byte*)allocator + 4) = *(int*)((byte*)allocator + 4) + (int)size;
			*(int*)out_page = *(int*)allocator;
			result = memory;
		}
		return result;
	}

	/// <summary>
	/// The new page holds at least 32768 bytes of data. It is linked after the current page, which
	/// keeps its bytes used at 12, and becomes the allocator's page with size bytes used.
	/// </summary>
	internal static unsafe void* AllocateOutOfPage(pugi.impl.xml_allocator* allocator, uint size, pugi.impl.xml_memory_page** out_page)
	{
		// A request larger than 32768 gets a page sized to it, so the request always fits after
		// the 20-byte header.
		void* memory = Module1.AllocateMemory(20U + (size > 32768U ? size : 32768U));
		if (memory == null)
		{
			*(int*)out_page = 0;
			return null;
		}
		pugi.impl.xml_memory_page* page = Module1.InitMemoryPage(memory);
		// The new page takes the owner word at 0 from the current page. The current page gets its
		// final used count at 12 and its next link at 8 set to the new page, and the new page's
		// previous link at 4 points back to it.
		pugi.impl.xml_memory_page* current = (pugi.impl.xml_memory_page*)(*(int*)allocator);
		*(int*)page = *(int*)current;
		*(int*)((byte*)current + 12) = *(int*)((byte*)allocator + 4);
		*(int*)((byte*)current + 8) = (int)page;
		*(int*)((byte*)page + 4) = (int)current;
		*(int*)allocator = (int)page;
		*(int*)((byte*)allocator + 4) = (int)size;
		*(int*)((byte*)page + 12) = (int)size;
		*(int*)out_page = (int)page;
		// Data starts right after the 20-byte header.
		return (byte*)page + 20;
	}

	internal static unsafe void* AllocateWithPage(pugi.impl.xml_allocator* allocator, uint size, pugi.impl.xml_memory_page** out_page)
	{
		return Module1.AllocateFromPage(allocator, size, out_page);
	}

	/// <summary>
	/// Takes 20 bytes from the page allocator and records the page in the attribute. Returns null
	/// if no page could be had.
	/// </summary>
	internal static unsafe pugi.xml_attribute_struct* AllocateAttribute(pugi.impl.xml_allocator* alloc)
	{
		pugi.impl.xml_memory_page* page = null;
		void* memory = Module1.AllocateWithPage(alloc, 20U, &page);
		if (memory == null)
		{
			return null;
		}
		return Module1.InitAttribute((pugi.xml_attribute_struct*)memory, page);
	}

	/// <summary>
	/// Takes 32 bytes for a node. InitNode packs the page and the type into its first word.
	/// </summary>
	internal static unsafe pugi.xml_node_struct* AllocateNode(pugi.impl.xml_allocator* alloc, pugi.xml_node_type type)
	{
		pugi.impl.xml_memory_page* page = null;
		void* memory = Module1.AllocateWithPage(alloc, 32U, &page);
		if (memory == null)
		{
			return null;
		}
		return Module1.InitNode((pugi.xml_node_struct*)memory, page, type);
	}

	/// <summary>
	/// Uses the same circular-previous scheme as attributes: offset 12 is the parent, 16 the first
	/// child, 20 the previous sibling and 24 the next sibling. The parent is set in both branches.
	/// </summary>
	internal static unsafe void AppendChildNode(pugi.xml_node_struct* child, pugi.xml_node_struct* node)
	{
		*(int*)((byte*)child + 12) = (int)node;
		pugi.xml_node_struct* first = (pugi.xml_node_struct*)(*(int*)((byte*)node + 16));
		if (first != null)
		{
			pugi.xml_node_struct* prev_sibling_c = (pugi.xml_node_struct*)(*(int*)((byte*)first + 20));
			*(int*)((byte*)prev_sibling_c + 24) = (int)child;
			*(int*)((byte*)child + 20) = (int)prev_sibling_c;
			*(int*)((byte*)first + 20) = (int)child;
		}
		else
		{
			*(int*)((byte*)node + 16) = (int)child;
			*(int*)((byte*)child + 20) = (int)child;
		}
	}

	/// <summary>
	/// Returns null on a failed allocation, leaving the parent's children untouched.
	/// </summary>
	internal static unsafe pugi.xml_node_struct* AppendNewNode(pugi.xml_node_struct* node, pugi.impl.xml_allocator* alloc, pugi.xml_node_type type)
	{
		pugi.xml_node_struct* result;
		if (!Module1.IsAllocationAllowed(alloc))
		{
			result = null;
		}
		else
		{
			pugi.xml_node_struct* child = Module1.AllocateNode(alloc, type);
			if (child == null)
			{
				result = null;
			}
			else
			{
				Module1.AppendChildNode(child, node);
				result = child;
			}
		}
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsParseSuccess(pugi.xml_parse_result* parseResult)
	{
		// A status word of zero means success.
		return *(int*)parseResult == 0;
	}

	/// <summary>
	/// Returns true at the first element-type node. A null start gives false, and the last
	/// sibling's zero next link ends the walk.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool ContainsElementInChain(pugi.xml_node_struct* node)
	{
		while (node != null)
		{
			// Low bits hold type - 1. The walk follows next-sibling links only.
			if ((pugi.xml_node_type)((*(int*)node & 7) + 1) == pugi.xml_node_type.node_element)
			{
				return true;
			}
			node = (pugi.xml_node_struct*)(*(int*)((byte*)node + 24));
		}
		return false;
	}

	/// <summary>
	/// The status starts at 4, which is non-zero, so IsParseSuccess reads a result that was never
	/// filled in as a failure. The two following words are cleared.
	/// </summary>
	internal static unsafe pugi.xml_parse_result* ResetParseResult(pugi.xml_parse_result* parseResult)
	{
		*(int*)parseResult = 4;
		*(int*)((byte*)parseResult + 4) = 0;
		*(int*)((byte*)parseResult + 8) = 0;
		return parseResult;
	}

	/// <summary>
	/// Picks the UTF-16 byte order of the running process.
	/// </summary>
	internal static pugi.xml_encoding DetectEncoding()
	{
		pugi.xml_encoding result;
		if (Module1.IsLittleEndian())
		{
			result = pugi.xml_encoding.encoding_utf16_le;
		}
		else
		{
			result = pugi.xml_encoding.encoding_utf16_be;
		}
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsLittleEndian()
	{
		return BitConverter.IsLittleEndian;
	}

	/// <summary>
	/// True only for the same width with opposite byte order: UTF-16 BE and LE, or UTF-32 BE and
	/// LE, in either order. Two equal encodings give false.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool AreEquivalentEncodings(pugi.xml_encoding le, pugi.xml_encoding re)
	{
		return !((le != pugi.xml_encoding.encoding_utf16_be || re != pugi.xml_encoding.encoding_utf16_le)
			&& (le != pugi.xml_encoding.encoding_utf16_le || re != pugi.xml_encoding.encoding_utf16_be)
			&& (le != pugi.xml_encoding.encoding_utf32_be || re != pugi.xml_encoding.encoding_utf32_le)
			&& (le != pugi.xml_encoding.encoding_utf32_le || re != pugi.xml_encoding.encoding_utf32_be));
	}

	/// <summary>
	/// Applies when encoding is either UTF-16 order, since native is UTF-16 and the opposite order
	/// counts as equivalent. It writes a zero unit after the last whole unit and returns the byte
	/// size including that unit. Example: size 7 gives length 3, a zero at byte 6 and a result of
	/// 8. The buffer must have room for the extra unit. Any other encoding returns size and writes
	/// nothing.
	/// </summary>
	internal static unsafe uint ZeroTerminateBuffer(void* buffer, uint size, pugi.xml_encoding encoding)
	{
		uint length;
		pugi.xml_encoding nativeEncoding = Module1.DetectEncoding();
		uint result;
		if (encoding == nativeEncoding || Module1.AreEquivalentEncodings(encoding, nativeEncoding))
		{
			length = size / 2U;
			*(short*)((byte*)buffer + (int)(length * 2U)) = 0;
			result = (length + 1U) * 2U;
		}
		else
		{
			result = size;
		}
		return result;
	}

	internal static unsafe void FreeMemory(void* ptr)
	{
		free(ptr);
	}

	internal static unsafe void DestroyDocument(pugi.xml_document* document)
	{
		Module1.DestroyDocumentInternal(document);
	}

	/// <summary>
	/// Frees the buffer at 4 and every page linked after the sentinel page at 8, then clears _root.
	/// </summary>
	internal static unsafe void DestroyDocumentInternal(pugi.xml_document* document)
	{
		Module1.FreeMemory((void*)(*(int*)((byte*)document + 4)));
		*(int*)((byte*)document + 4) = 0;
		// Offset 8 + 8 is the next link of the sentinel page held inside the document, so the
		// sentinel itself is not passed to FreeMemory.
		pugi.impl.xml_memory_page* page = (pugi.impl.xml_memory_page*)(*(int*)((byte*)document + 8 + 8));
		while (page != null)
		{
			// The next link is read before the page it lives in is freed.
			pugi.impl.xml_memory_page* next = (pugi.impl.xml_memory_page*)(*(int*)((byte*)page + 8));
			Module1.FreeMemory(page);
			page = next;
		}
		*(int*)document = 0;
	}

	internal static unsafe pugi.xml_node* ResetNode(pugi.xml_node* node)
	{
		*(int*)node = 0;
		return node;
	}

	/// <summary>
	/// Clears the five words of the 20-byte page header: owner at 0, previous at 4, next at 8 and
	/// used count at 12 among them.
	/// </summary>
	internal static unsafe pugi.impl.xml_memory_page* InitMemoryPage(void* memory)
	{
		pugi.impl.xml_memory_page* page = (pugi.impl.xml_memory_page*)memory;
		*(int*)page = 0;
		*(int*)((byte*)page + 4) = 0;
		*(int*)((byte*)page + 8) = 0;
		*(int*)((byte*)page + 12) = 0;
		*(int*)((byte*)page + 16) = 0;
		return page;
	}

	/// <summary>
	/// Returns the given storage, and size is ignored.
	/// </summary>
	internal static unsafe void* PlaceNew(uint size, void* _Where)
	{
		return _Where;
	}

	internal static unsafe void delete(void* pointer, void* place)
	{
	}

	/// <summary>
	/// The page address and type - 1 share word 0. The page address must therefore have its low
	/// three bits clear for ContainsElementInChain to read the type back with mask 7. Types 1 to 8
	/// map to 0 to 7. All seven other words are cleared.
	/// </summary>
	internal static unsafe pugi.xml_node_struct* InitNode(pugi.xml_node_struct* node, pugi.impl.xml_memory_page* page, pugi.xml_node_type type)
	{
		*(int*)node = (int)page | ((int)type - 1);
		*(int*)((byte*)node + 4) = 0;
		*(int*)((byte*)node + 8) = 0;
		*(int*)((byte*)node + 12) = 0;
		*(int*)((byte*)node + 16) = 0;
		*(int*)((byte*)node + 20) = 0;
		*(int*)((byte*)node + 24) = 0;
		*(int*)((byte*)node + 28) = 0;
		return node;
	}

	/// <summary>
	/// The allocator starts on root with the used count copied from the page's offset 12.
	/// </summary>
	internal static unsafe pugi.impl.xml_allocator* InitAllocator(pugi.impl.xml_allocator* allocator, pugi.impl.xml_memory_page* root)
	{
		*(int*)allocator = (int)root;
		*(int*)((byte*)allocator + 4) = *(int*)((byte*)root + 12);
		return allocator;
	}

	/// <summary>
	/// A document struct is a 32-byte node followed by an allocator at 32 and two words at 40 and
	/// 44, which are cleared.
	/// </summary>
	internal static unsafe pugi.impl.xml_document_struct* InitDocumentStruct(pugi.impl.xml_document_struct* document, pugi.impl.xml_memory_page* page)
	{
		Module1.InitNode((pugi.xml_node_struct*)document, page, pugi.xml_node_type.node_document);
		Module1.InitAllocator((pugi.impl.xml_allocator*)((byte*)document + 32), page);
		*(int*)((byte*)document + 40) = 0;
		*(int*)((byte*)document + 44) = 0;
		return document;
	}

	/// <summary>
	/// Clears the root pointer and the buffer word at 4 before building a fresh root. It must run
	/// before anything is allocated through the document.
	/// </summary>
	internal static unsafe pugi.xml_document* ResetDocumentState(pugi.xml_document* document)
	{
		Module1.ResetNode((pugi.xml_node*)document);
		*(int*)((byte*)document + 4) = 0;
		Module1.CreateDocumentRoot(document);
		return document;
	}

	/// <summary>
	/// The sentinel page sits 8 bytes into the document and counts as full, so the first node opens
	/// a real page. The document node in its data is _root and the page's owner.
	/// </summary>
	internal static unsafe void CreateDocumentRoot(pugi.xml_document* document)
	{
		pugi.impl.xml_memory_page* page = Module1.InitMemoryPage((void*)((byte*)document + 8));
		*(int*)((byte*)page + 12) = 32768;
		// The lone root gets its previous-sibling link at 20 pointing to itself, matching the
		// shape AppendChildNode gives a single child. The page owner word and the document's root
		// word then point at it.
		pugi.impl.xml_document_struct* root = Module1.InitDocumentStruct((pugi.impl.xml_document_struct*)((byte*)page + 20), page);
		*(int*)((byte*)root + 20) = (int)root;
		*(int*)page = (int)root;
		*(int*)document = (int)root;
	}

	/// <summary>
	/// handler points 48 bytes into its object, and the count sits at object offset 12. Returns the
	/// incremented count.
	/// </summary>
	internal static unsafe int AddRefRequestHandler(FbsWrapper.CFbsRequestHandler* handler)
	{
		return Module1.AddRefCount((CefRefCount*)((byte*)handler - 48 + 12));
	}

	/// <summary>
	/// Returns the decremented count, and acting on zero is left to the caller.
	/// </summary>
	internal static unsafe int ReleaseRequestHandler(FbsWrapper.CFbsRequestHandler* handler)
	{
		return Module1.ReleaseRefCount((CefRefCount*)((byte*)handler - 48 + 12));
	}

	/// <summary>
	/// Interlocked keeps concurrent increments from being lost. The value returned is the one after
	/// the increment.
	/// </summary>
	internal static unsafe int AddRefCount(CefRefCount* count)
	{
		return System.Threading.Interlocked.Increment(ref *(int*)count);
	}

	internal static unsafe int ReleaseRefCount(CefRefCount* count)
	{
		return System.Threading.Interlocked.Decrement(ref *(int*)count);
	}

	/// <summary>
	/// The critical section is at offset 16 from handler as given. Each lock must be paired with
	/// UnlockRequestHandler.
	/// </summary>
	internal static unsafe void LockRequestHandler(FbsWrapper.CFbsRequestHandler* handler)
	{
		Module1.LockCriticalSection((CefCriticalSection*)((byte*)handler + 16));
	}

	internal static unsafe void UnlockRequestHandler(FbsWrapper.CFbsRequestHandler* handler)
	{
		Module1.UnlockCriticalSection((CefCriticalSection*)((byte*)handler + 16));
	}

	/// <summary>
	/// handler points 48 bytes into the object. Members are released on the object start. Then,
	/// when bit 0 of flags is set, that start is passed to delete. Returns the object start.
	/// </summary>
	internal static unsafe void* DestroyRequestHandler(FbsWrapper.CFbsRequestHandler* handler, uint flags)
	{
		Module1.ReleaseRequestHandlerMembers((FbsWrapper.CFbsRequestHandler*)((byte*)handler - 48));
		if ((flags & 1U) != 0U)
		{
			Module1.delete((byte*)handler - 48);
		}
		return (byte*)handler - 48;
	}

	internal static unsafe void ReleaseRequestHandlerMembers(FbsWrapper.CFbsRequestHandler* handler)
	{
		// Adds the 48 back, so both calls receive the interior pointer.
		Module1.DestructRequestHandler((FbsWrapper.CFbsRequestHandler*)((byte*)handler + 48));
		Module1.DestroyCefBase((CefBase*)((byte*)handler + 48));
	}

	internal static unsafe void DestructRequestHandler(FbsWrapper.CFbsRequestHandler* handler)
	{
	}

	internal static unsafe void DestroyCefBase(CefBase* @base)
	{
	}

	internal static unsafe void DestroyRequestHandlerBase(CefRequestHandler* handler)
	{
	}

	/// <summary>
	/// Returns first, and second is not read.
	/// </summary>
	internal static unsafe CefBase* SelectBase(CefBase* first, CefBase* second)
	{
		return first;
	}

	internal static unsafe void DestroyRequestHandlerStruct(CefRequestHandler* handler)
	{
		Module1.DestroyRequestHandlerBase((CefRequestHandler*)((byte*)handler + 8));
		Module1.DestroyCefBase((CefBase*)((byte*)handler + 8));
	}

	/// <summary>
	/// adapter points 48 bytes into its object, and the count sits at object offset 40.
	/// </summary>
	internal static unsafe int AddRefStreamAdapter(FbsWrapper.StreamAdapter* adapter)
	{
		return Module1.AddRefCount((CefRefCount*)((byte*)adapter - 48 + 40));
	}

	internal static unsafe int ReleaseStreamAdapter(FbsWrapper.StreamAdapter* adapter)
	{
		return Module1.ReleaseRefCount((CefRefCount*)((byte*)adapter - 48 + 40));
	}

	internal static unsafe void DestroyReadHandler(CefReadHandler* handler)
	{
	}

	internal static unsafe void DestroyStreamAdapter(FbsWrapper.StreamAdapter* adapter)
	{
		Module1.DestructStreamAdapter((FbsWrapper.StreamAdapter*)((byte*)adapter + 48));
		Module1.DestroyCefBase((CefBase*)((byte*)adapter + 48));
	}

	internal static unsafe void DestructStreamAdapter(FbsWrapper.StreamAdapter* adapter)
	{
	}

	internal static unsafe void DestroyReadHandlerStruct(CefReadHandler* handler)
	{
		Module1.DestroyReadHandler((CefReadHandler*)((byte*)handler + 8));
		Module1.DestroyCefBase((CefBase*)((byte*)handler + 8));
	}

	/// <summary>
	/// With no file at offset 20 this does nothing, so a second call is harmless. Pending buffers
	/// are written before fclose, and the field is zeroed after it so the destructor does not close
	/// the file again.
	/// </summary>
	internal static unsafe void CloseDownloadFile(FbsWrapper.CDownloadHandler* handler)
	{
		if (*(int*)((byte*)handler + 20) == 0)
		{
			return;
		}
		Module1.FinishDownloadFile(handler);
		Module1.fclose((_iobuf*)(*(int*)((byte*)handler + 20)));
		*(int*)((byte*)handler + 20) = 0;
	}

	/// <summary>
	/// The pending buffers at 24 are taken out under the lock, then written to the file at 20 in
	/// order and deleted.
	/// </summary>
	internal static unsafe void FinishDownloadFile(FbsWrapper.CDownloadHandler* handler)
	{
		FbsWrapper.CDownloadHandler.AutoLock autoLock;
		std.BufferPtrVector buffers = default(std.BufferPtrVector);
		std.BufferPtrIterator iterator;
		std.BufferPtrIterator end;
		Module1.InitAutoLock(&autoLock, handler);
		try
		{
			// Only the copy and the clear happen under the lock. The file writes below run after
			// it is released.
			Module1.AssignVector(&buffers, (std.BufferPtrVector*)((byte*)handler + 24));
			Module1.ClearVectorElements((std.BufferPtrVector*)((byte*)handler + 24));
		}
		finally
		{
			// finally releases the lock even if AssignVector throws the length error.
			Module1.ExitAutoLock(&autoLock);
		}
		Module1.GetVectorBegin(&buffers, &iterator);
		while (Module1.IteratorNotEquals((std.BufferPtrIteratorBase*)&iterator, (std.BufferPtrIteratorBase*)Module1.GetVectorEnd(&buffers, &end)))
		{
			// Each element is a pointer to one char buffer.
			std.CharVector* buffer = (std.CharVector*)(*(int*)Module1.VectorFirstElement(&iterator));
			// An empty buffer is skipped, since GetBufferAt treats index 0 of an empty buffer as
			// out of range.
			if (Module1.GetBufferSize(buffer) != 0U)
			{
				Module1.fwrite(Module1.GetBufferAt(buffer, 0U), 1U, Module1.GetBufferSize(buffer), (_iobuf*)(*(int*)((byte*)handler + 20)));
			}
			// Every buffer is deleted after its turn, empty or not.
			Module1.DeleteVectorBuffer(buffer, 1U);
			Module1.IncrementIterator(&iterator);
		}
		// Frees the copy's array only. The buffers it pointed at were already deleted in the loop.
		Module1.ClearVector(&buffers);
	}

	internal static unsafe void CloseFile(_iobuf* file)
	{
		Module1.fclose(file);
	}

	/// <summary>
	/// handler points 84 bytes into its object, and the count sits at object offset 48.
	/// </summary>
	internal static unsafe int AddRefDownloadHandler(FbsWrapper.CDownloadHandler* handler)
	{
		return Module1.AddRefCount((CefRefCount*)((byte*)handler - 84 + 48));
	}

	internal static unsafe int ReleaseDownloadHandler(FbsWrapper.CDownloadHandler* handler)
	{
		return Module1.ReleaseRefCount((CefRefCount*)((byte*)handler - 84 + 48));
	}

	/// <summary>
	/// Stores the handler and locks it. ExitAutoLock unlocks that same stored handler, so the two
	/// calls work as a scope guard.
	/// </summary>
	internal static unsafe FbsWrapper.CDownloadHandler.AutoLock* InitAutoLock(FbsWrapper.CDownloadHandler.AutoLock* autoLock, FbsWrapper.CDownloadHandler* @base)
	{
		*(int*)autoLock = (int)@base;
		Module1.LockDownloadHandler((FbsWrapper.CDownloadHandler*)(*(int*)autoLock));
		return autoLock;
	}

	internal static unsafe void ExitAutoLock(FbsWrapper.CDownloadHandler.AutoLock* autoLock)
	{
		Module1.UnlockDownloadHandler((FbsWrapper.CDownloadHandler*)(*(int*)autoLock));
	}

	internal static unsafe void LockDownloadHandler(FbsWrapper.CDownloadHandler* handler)
	{
		// The critical section is at offset 52 from handler as given.
		Module1.LockCriticalSection((CefCriticalSection*)((byte*)handler + 52));
	}

	internal static unsafe void UnlockDownloadHandler(FbsWrapper.CDownloadHandler* handler)
	{
		Module1.UnlockCriticalSection((CefCriticalSection*)((byte*)handler + 52));
	}

	internal static unsafe void DestroyCefDownloadHandler(CefDownloadHandler* handler)
	{
	}

	/// <summary>
	/// Releases the buffer's contents. When bit 0 of flags is set, it also passes the buffer itself
	/// to delete. Returns the buffer.
	/// </summary>
	internal static unsafe void* DeleteVectorBuffer(std.CharVector* buffer, uint flags)
	{
		Module1.DestroyBuffer(buffer);
		if ((flags & 1U) != 0U)
		{
			Module1.delete(buffer);
		}
		return buffer;
	}

	/// <summary>
	/// The data pointer at 12 is passed to delete, and the first, last and end words at 12, 16 and
	/// 20 are zeroed, so GetBufferSize reads 0 afterwards.
	/// </summary>
	internal static unsafe void DestroyBuffer(std.CharVector* buffer)
	{
		Module1.delete((void*)(*(int*)((byte*)buffer + 12)));
		*(int*)((byte*)buffer + 12) = 0;
		*(int*)((byte*)buffer + 16) = 0;
		*(int*)((byte*)buffer + 20) = 0;
	}

	internal static unsafe void DestroyDownloadHandler(FbsWrapper.CDownloadHandler* handler)
	{
		Module1.DestructDownloadHandler((FbsWrapper.CDownloadHandler*)((byte*)handler + 84));
		Module1.DestroyCefBase((CefBase*)((byte*)handler + 84));
	}

	/// <summary>
	/// handler points 84 bytes into the object. Buffers still pending are deleted unwritten, and a
	/// file still open is closed.
	/// </summary>
	internal static unsafe void DestructDownloadHandler(FbsWrapper.CDownloadHandler* handler)
	{
		byte* start = (byte*)handler - 84;
		// Walks the pending vector at object offset 24 from its first slot (offset 12) to its last
		// (offset 16), four bytes per pointer.
		for (int element = *(int*)(start + 24 + 12); element != *(int*)(start + 24 + 16); element += 4)
		{
			Module1.DeleteVectorBuffer((std.CharVector*)(*(int*)element), 1U);
		}
		// The array is released only after every buffer it points at has been deleted.
		Module1.ClearVector((std.BufferPtrVector*)(start + 24));
		if (*(int*)(start + 20) != 0)
		{
			// The field is zeroed after closing, as CloseDownloadFile does, so a later close sees
			// no file.
			Module1.CloseFile((_iobuf*)(*(int*)(start + 20)));
			*(int*)(start + 20) = 0;
		}
	}

	internal static unsafe void DestroyCefDownloadHandlerStruct(CefDownloadHandler* handler)
	{
		Module1.DestroyCefDownloadHandler((CefDownloadHandler*)((byte*)handler + 8));
		Module1.DestroyCefBase((CefBase*)((byte*)handler + 8));
	}

	internal static unsafe void DestroyStringStream(std.StringStream* stream)
	{
		Module1.DestroyStringStreamBase((std.StringStreamBase*)stream);
	}

	internal static unsafe void DestroyStringStreamBase(std.StringStreamBase* stream)
	{
	}

	/// <summary>
	/// The success flag from SetStringFromSource is dropped, and target is returned either way.
	/// </summary>
	internal static unsafe NativeStringHandle* AssignString(NativeStringHandle* target, ListItem* str)
	{
		Module1.SetStringFromSource(target, str);
		return target;
	}

	internal static unsafe CefRequest* GetRequest(NativeVectorHandle* holder)
	{
		// The holder's first word is the request pointer.
		return (CefRequest*)(*(int*)holder);
	}

	internal static unsafe CefResponse* GetResponse(ResponseHolder* holder)
	{
		return (CefResponse*)(*(int*)holder);
	}

	/// <summary>
	/// Allocates a GCHandle with no target and stores its value in the first word. It must be
	/// released by FreeGCHandle.
	/// </summary>
	[DebuggerStepThrough]
	internal static unsafe GCHandleRef* AllocNullGCHandle(GCHandleRef* handle)
	{
		IntPtr ptr = (IntPtr)GCHandle.Alloc(null);
		*(int*)handle = (int)ptr.ToPointer();
		return handle;
	}

	/// <summary>
	/// Allocates a new handle to the same target as source. The two handles are separate and must
	/// each be freed.
	/// </summary>
	[SpecialName]
	internal static unsafe GCHandleRef* CloneGCHandle(GCHandleRef* handle, GCHandleRef* source)
	{
		IntPtr ptr = new IntPtr(*(int*)source);
		GCHandle gcHandle = (GCHandle)ptr;
		IntPtr ptr2 = (IntPtr)GCHandle.Alloc(gcHandle.Target);
		*(int*)handle = (int)ptr2.ToPointer();
		return handle;
	}

	/// <summary>
	/// Frees the handle and zeroes the word. A second call reaches a zero value, which the cast to
	/// GCHandle rejects with InvalidOperationException.
	/// </summary>
	[DebuggerStepThrough]
	internal static unsafe void FreeGCHandle(GCHandleRef* handle)
	{
		IntPtr ptr = new IntPtr(*(int*)handle);
		GCHandle gcHandle = (GCHandle)ptr;
		gcHandle.Free();
		*(int*)handle = 0;
	}

	/// <summary>
	/// Retargets the existing handle in place, without allocating a new one.
	/// </summary>
	[DebuggerStepThrough]
	internal static unsafe GCHandleRef* SetGCHandleTarget(GCHandleRef* handle, CefDependency.CefHijack target)
	{
		IntPtr ptr = new IntPtr(*(int*)handle);
		GCHandle gcHandle = (GCHandle)ptr;
		gcHandle.Target = target;
		return handle;
	}

	/// <summary>
	/// Makes handle refer to source's object. The two handles stay distinct.
	/// </summary>
	internal static unsafe GCHandleRef* CopyGCHandleTarget(GCHandleRef* handle, GCHandleRef* source)
	{
		CefDependency.CefHijack cefHijack = Module1.GetGCHandleTarget(source);
		IntPtr ptr = new IntPtr(*(int*)handle);
		GCHandle gcHandle = (GCHandle)ptr;
		gcHandle.Target = cefHijack;
		return handle;
	}

	/// <summary>
	/// A null target gives null. A target of another type makes the cast throw
	/// InvalidCastException.
	/// </summary>
	internal static unsafe CefDependency.CefHijack GetGCHandleTarget(GCHandleRef* handle)
	{
		IntPtr ptr = new IntPtr(*(int*)handle);
		GCHandle gcHandle = (GCHandle)ptr;
		return (CefDependency.CefHijack)gcHandle.Target;
	}

	/// <summary>
	/// Reads the target in the same way as GetGCHandleTarget, including the cast.
	/// </summary>
	internal static unsafe CefDependency.CefHijack PeekGCHandleTarget(GCHandleRef* handle)
	{
		IntPtr ptr = new IntPtr(*(int*)handle);
		GCHandle gcHandle = (GCHandle)ptr;
		return (CefDependency.CefHijack)gcHandle.Target;
	}

	/// <summary>
	/// The stream stays reachable through this handle until FreeStreamHandle frees it.
	/// </summary>
	internal static unsafe StreamHandle* AllocStreamHandle(StreamHandle* handle, Stream stream)
	{
		IntPtr ptr = (IntPtr)GCHandle.Alloc(stream);
		*(int*)handle = (int)ptr.ToPointer();
		return handle;
	}

	[DebuggerStepThrough]
	internal static unsafe void FreeStreamHandle(StreamHandle* handle)
	{
		IntPtr ptr = new IntPtr(*(int*)handle);
		GCHandle gcHandle = (GCHandle)ptr;
		gcHandle.Free();
		*(int*)handle = 0;
	}

	/// <summary>
	/// Copies _Right's element pointers into vector, and assigning a vector to itself does nothing.
	/// An empty source empties vector and keeps its array. A source no longer than vector is copied
	/// over it and the tail dropped. A source within capacity overwrites the existing count and
	/// appends the rest. Otherwise the old array is released and exactly the source count reserved.
	/// Example: count 2, capacity 4 and a source of 3 copy two pointers, append one, and set last
	/// to first + 12. Only pointers are copied, so both vectors then name the same buffers.
	/// </summary>
	internal static unsafe std.BufferPtrVector* AssignVector(std.BufferPtrVector* vector, std.BufferPtrVector* _Right)
	{
		std.BufferPtrVector* result;
		if (vector != _Right)
		{
			if (Module1.GetVectorCount(_Right) == 0U)
			{
				Module1.ClearVectorElements(vector);
			}
			else if (Module1.GetVectorCount(_Right) <= Module1.GetVectorCount(vector))
			{
				std.CharVector** newLast = Module1.CopyRange((std.CharVector**)(*(int*)((byte*)_Right + 12)), (std.CharVector**)(*(int*)((byte*)_Right + 16)), (std.CharVector**)(*(int*)((byte*)vector + 12)));
				Module1.RemoveVectorRange(vector, newLast, (std.CharVector**)(*(int*)((byte*)vector + 16)));
				*(int*)((byte*)vector + 16) = *(int*)((byte*)vector + 12) + (int)Module1.GetVectorCount(_Right) * 4;
			}
			else if (Module1.GetVectorCount(_Right) <= Module1.GetVectorCapacity(vector))
			{
				// middle is the source slot matching vector's current count, where appending
				// starts.
				std.CharVector** middle = (std.CharVector**)(*(int*)((byte*)_Right + 12) + (int)(Module1.GetVectorCount(vector) * 4U));
				Module1.CopyRange((std.CharVector**)(*(int*)((byte*)_Right + 12)), middle, (std.CharVector**)(*(int*)((byte*)vector + 12)));
				*(int*)((byte*)vector + 16) = (int)Module1.UninitializedCopy(vector, middle, (std.CharVector**)(*(int*)((byte*)_Right + 16)), (std.CharVector**)(*(int*)((byte*)vector + 16)));
			}
			else
			{
				if (*(int*)((byte*)vector + 12) != 0)
				{
					Module1.RemoveVectorRange(vector, (std.CharVector**)(*(int*)((byte*)vector + 12)), (std.CharVector**)(*(int*)((byte*)vector + 16)));
					Module1.DeallocateElements((NativeSpanHandle*)((byte*)vector + 8), (std.CharVector**)(*(int*)((byte*)vector + 12)), (uint)(*(int*)((byte*)vector + 20) - *(int*)((byte*)vector + 12) >> 2));
				}
				// The count is non-zero here, so ReserveVector either allocates or throws the
				// length error.
				if (Module1.ReserveVector(vector, Module1.GetVectorCount(_Right)))
				{
					*(int*)((byte*)vector + 16) = (int)Module1.UninitializedCopy(vector, (std.CharVector**)(*(int*)((byte*)_Right + 12)), (std.CharVector**)(*(int*)((byte*)_Right + 16)), (std.CharVector**)(*(int*)((byte*)vector + 12)));
				}
			}
		}
		result = vector;
		return result;
	}

	/// <summary>
	/// Copies raw pointer bytes with memmove and returns the destination end. Example: three
	/// elements move 12 bytes and return _Dest + 3.
	/// </summary>
	internal static unsafe std.CharVector** CopyRange(std.CharVector** _First, std.CharVector** _Last, std.CharVector** _Dest)
	{
		uint bytes = (uint)((byte*)_Last - (byte*)_First);
		Module1.memmove(_Dest, _First, bytes);
		return (std.CharVector**)((byte*)_Dest + bytes);
	}

	/// <summary>
	/// The elements are plain pointers, so filling uninitialized slots is the same byte copy.
	/// </summary>
	internal static unsafe std.CharVector** UninitializedCopy(std.BufferPtrVector* vector, std.CharVector** _First, std.CharVector** _Last, std.CharVector** _Dest)
	{
		return Module1.CopyRange(_First, _Last, _Dest);
	}

	/// <summary>
	/// Word 0 of the iterator is the container and word 4 the current slot. The begin iterator
	/// takes the first slot from offset 12.
	/// </summary>
	internal static unsafe std.BufferPtrIterator* GetVectorBegin(std.BufferPtrVector* vector, std.BufferPtrIterator* iterator)
	{
		Module1.InitIterator(iterator, (std.CharVector**)(*(int*)((byte*)vector + 12)), (std._Container_base_aux*)vector);
		return iterator;
	}

	internal static unsafe std.BufferPtrIterator* GetVectorEnd(std.BufferPtrVector* vector, std.BufferPtrIterator* iterator)
	{
		// The end iterator takes the last slot from offset 16.
		Module1.InitIterator(iterator, (std.CharVector**)(*(int*)((byte*)vector + 16)), (std._Container_base_aux*)vector);
		return iterator;
	}

	internal static unsafe std.BufferPtrIterator* InitIterator(std.BufferPtrIterator* iterator, std.CharVector** _Ptr, std._Container_base_aux* container)
	{
		*(int*)iterator = (int)container;
		*(int*)((byte*)iterator + 4) = (int)_Ptr;
		return iterator;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsVectorEmpty(std.BufferPtrVector* vector)
	{
		return Module1.GetVectorCount(vector) == 0U;
	}

	internal static unsafe std.CharVector** VectorFirstElement(std.BufferPtrIterator* iterator)
	{
		return Module1.DereferenceIterator((std.BufferPtrIteratorBase*)iterator);
	}

	internal static unsafe std.CharVector** DereferenceIterator(std.BufferPtrIteratorBase* iterator)
	{
		return (std.CharVector**)(*(int*)((byte*)iterator + 4));
	}

	internal static unsafe std.BufferPtrIterator* IncrementIterator(std.BufferPtrIterator* iterator)
	{
		Module1.AdvanceIterator((std.BufferPtrIteratorBase*)iterator);
		return iterator;
	}

	/// <summary>
	/// Moves ahead one 4-byte slot.
	/// </summary>
	internal static unsafe void AdvanceIterator(std.BufferPtrIteratorBase* iterator)
	{
		*(int*)((byte*)iterator + 4) = *(int*)((byte*)iterator + 4) + 4;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IteratorNotEquals(std.BufferPtrIteratorBase* iterator, std.BufferPtrIteratorBase* _Right)
	{
		return !Module1.IteratorEquals(iterator, _Right);
	}

	/// <summary>
	/// Compares only the slot positions. The containers are not compared.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IteratorEquals(std.BufferPtrIteratorBase* iterator, std.BufferPtrIteratorBase* _Right)
	{
		return *(int*)((byte*)iterator + 4) == *(int*)((byte*)_Right + 4);
	}

	internal static unsafe uint GetBufferSize(std.CharVector* buffer)
	{
		// The byte count of a char buffer is last (offset 16) minus first (offset 12).
		return (uint)(*(int*)((byte*)buffer + 16) - *(int*)((byte*)buffer + 12));
	}

	internal static unsafe sbyte* GetBufferAt(std.CharVector* buffer, uint _Pos)
	{
		// An index at or past the size is reported through _invalid_parameter_noinfo, and an empty
		// buffer has no valid index.
		if (_Pos >= Module1.GetBufferSize(buffer))
		{
			_invalid_parameter_noinfo();
		}
		return (sbyte*)(*(int*)((byte*)buffer + 12) + (int)_Pos);
	}

	internal static unsafe CefDownloadHandler* GetDownloadHandlerPtr(DownloadHolder* holder)
	{
		return (CefDownloadHandler*)(*(int*)holder);
	}

	internal static unsafe FbsWrapper.StreamAdapter* GetStreamAdapterPtr(StreamAdapterHolder* holder)
	{
		return (FbsWrapper.StreamAdapter*)(*(int*)holder);
	}

	internal static unsafe HandleBase* AssignSelf(HandleBase* target, HandleBase* source)
	{
		// Copies the first word of source into target.
		return Module1.AssignSelf(target, *(int*)source);
	}

	internal static unsafe HandleBase* AssignSelf(HandleBase* target, int source)
	{
		*(int*)target = source;
		return target;
	}

	internal static unsafe void DestroyVectorProxy(std.VectorProxy* proxy)
	{
		Module1.DestroyVectorProxyBase((std.VectorProxyBase*)proxy);
	}

	internal static unsafe void DestroyVectorProxyBase(std.VectorProxyBase* proxy)
	{
	}

	internal static unsafe void DestroyStorageHolder(std.StorageHolder* storage)
	{
		Module1.DestroyStorage((std.Storage*)storage);
	}

	internal static unsafe void DestroyStorage(std.Storage* storage)
	{
	}

	internal static unsafe void DestroyProxyStorage(std.ProxyStorage* storage)
	{
		// Passes the same pointer down four levels, ending in DestroyProxyCore.
		Module1.DestroyOuterProxy((std.OuterProxy*)storage);
	}

	internal static unsafe void DestroyOuterProxy(std.OuterProxy* proxy)
	{
		Module1.DestroyMiddleProxy((std.MiddleProxy*)proxy);
	}

	internal static unsafe void DestroyMiddleProxy(std.MiddleProxy* proxy)
	{
		Module1.DestroyInnerProxy((std.InnerProxy*)proxy);
	}

	internal static unsafe void DestroyInnerProxy(std.InnerProxy* proxy)
	{
		Module1.DestroyProxyCore((std.ProxyCore*)proxy);
	}

	internal static unsafe void DestroyProxyCore(std.ProxyCore* proxy)
	{
	}

	/// <summary>
	/// An item of length 0 clears the target and returns true. Otherwise the target is given a
	/// string if it lacks one, and the copy's result is returned. That result is false when
	/// allocation fails, in which case the old text stays.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool SetStringFromSource(NativeStringHandle* target, ListItem* str)
	{
		if (Module1.IsItemEmpty(str))
		{
			Module1.ClearString(target);
			return true;
		}
		Module1.PrepareString(target);
		return Module1.CopyItemTo(str, *(int*)((byte*)target + 4));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsItemEmpty(ListItem* item)
	{
		// The item's length in chars is the word at offset 4.
		return *(int*)((byte*)item + 4) == 0;
	}

	/// <summary>
	/// A handle without a CEF string at 4 gets a zeroed one that it owns (flag at 8): characters at
	/// 0, length at 4.
	/// </summary>
	internal static unsafe void PrepareString(NativeStringHandle* handle)
	{
		if (*(int*)((byte*)handle + 4) == 0)
		{
			byte* str = (byte*)Module1.AllocateMemory(12U);
			*(int*)str = 0;
			*(int*)(str + 4) = 0;
			*(int*)(str + 8) = 0;
			*(int*)((byte*)handle + 4) = (int)str;
			*(byte*)((byte*)handle + 8) = 1;
		}
	}

	/// <summary>
	/// str is the CEF string's address. Its old characters are freed and the item's are copied
	/// with a terminating 0.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool CopyItemTo(ListItem* item, int str)
	{
		// The item has its characters pointer at 0 and its length at 4. Example: length 5
		// allocates 12 bytes, copies 10 and writes a zero at index 5.
		int length = *(int*)((byte*)item + 4);
		char* chars = (char*)Module1.AllocateMemory((uint)(length + 1) * 2U);
		if (chars == null)
		{
			// The new buffer is allocated before the old one is touched, so a failure leaves the
			// string as it was.
			return false;
		}
		Module1.memmove(chars, (void*)(*(int*)item), (uint)length * 2U);
		chars[length] = '\0';
		Module1.FreeMemory((void*)(*(int*)str));
		*(int*)str = (int)chars;
		*(int*)(str + 4) = length;
		return true;
	}

	/// <summary>
	/// Frees the characters and zeroes the pointer and length, but keeps the string struct and the
	/// ownership flag. A handle with no string is left alone.
	/// </summary>
	internal static unsafe void ClearString(NativeStringHandle* handle)
	{
		int str = *(int*)((byte*)handle + 4);
		if (str != 0)
		{
			Module1.FreeMemory((void*)(*(int*)str));
			*(int*)str = 0;
			*(int*)(str + 4) = 0;
		}
	}

	internal static unsafe CefRequest* GetRequestHandle(NativeVectorHandle* holder)
	{
		return (CefRequest*)(*(int*)holder);
	}

	internal static unsafe uint GetVectorCapacity(std.BufferPtrVector* vector)
	{
		int num;
		if (*(int*)((byte*)vector + 12) == 0)
		{
			num = 0;
		}
		else
		{
			// Capacity counts 4-byte slots from first (offset 12) to end (offset 20). An
			// unallocated vector gives 0.
			num = *(int*)((byte*)vector + 20) - *(int*)((byte*)vector + 12) >> 2;
		}
		return (uint)num;
	}

	internal static unsafe uint GetVectorCount(std.BufferPtrVector* vector)
	{
		// Count is (last - first) >> 2, so 12 bytes give 3.
		return (uint)(*(int*)((byte*)vector + 16) - *(int*)((byte*)vector + 12) >> 2);
	}

	/// <summary>
	/// Zeroes all three fields first, so any old array must already be released, as AssignVector
	/// does. Capacity 0 returns false with no array. More than GetMaxSize throws. Otherwise it
	/// allocates capacity slots and sets last to first and end to first + 4 * capacity.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool ReserveVector(std.BufferPtrVector* vector, uint _Capacity)
	{
		*(int*)((byte*)vector + 12) = 0;
		*(int*)((byte*)vector + 16) = 0;
		*(int*)((byte*)vector + 20) = 0;
		uint num;
		if (_Capacity == 0U)
		{
			num = 0;
		}
		else
		{
			if (Module1.GetMaxSize(vector) < _Capacity)
			{
				Module1.ThrowLengthError();
			}
			else
			{
				*(int*)((byte*)vector + 12) = (int)Module1.AllocateElements((NativeSpanHandle*)((byte*)vector + 8), _Capacity);
				*(int*)((byte*)vector + 16) = *(int*)((byte*)vector + 12);
				*(int*)((byte*)vector + 20) = *(int*)((byte*)vector + 12) + (int)_Capacity * 4;
			}
			num = 1;
		}
		return num != 0;
	}

	internal static unsafe uint GetMaxSize(std.BufferPtrVector* vector)
	{
		// 0x3FFFFFFF is the largest count whose size in 4-byte slots still fits in a uint
		// (0xFFFFFFFC).
		return 1073741823U;
	}

	internal static void ThrowLengthError()
	{
		throw new InvalidOperationException("vector<T> too long");
	}

	internal static unsafe std.CharVector** AllocateElements(NativeSpanHandle* allocator, uint count)
	{
		// Four bytes per element pointer.
		return (std.CharVector**)Module1.AllocateMemory(count * 4U);
	}

	internal static unsafe void DeallocateElements(NativeSpanHandle* allocator, std.CharVector** ptr, uint count)
	{
		Module1.delete(ptr);
	}

	internal static unsafe void RemoveVectorRange(std.BufferPtrVector* vector, std.CharVector** _First, std.CharVector** _Last)
	{
		Module1.DestroyRange(_First, _Last, (NativeSpanHandle*)((byte*)vector + 8));
	}

	/// <summary>
	/// The elements are raw pointers: there is nothing to destroy.
	/// </summary>
	internal static unsafe void DestroyRange(std.CharVector** _First, std.CharVector** _Last, NativeSpanHandle* allocator)
	{
	}

	/// <summary>
	/// Empties the vector and keeps its storage.
	/// </summary>
	internal static unsafe void ClearVectorElements(std.BufferPtrVector* vector)
	{
		Module1.RemoveVectorRange(vector, (std.CharVector**)(*(int*)((byte*)vector + 12)), (std.CharVector**)(*(int*)((byte*)vector + 16)));
		*(int*)((byte*)vector + 16) = *(int*)((byte*)vector + 12);
	}

	/// <summary>
	/// Releases the array and zeroes first, last and end, unlike ClearVectorElements, which keeps
	/// the array. The buffers that were pointed at are not deleted.
	/// </summary>
	internal static unsafe void ClearVector(std.BufferPtrVector* vector)
	{
		if (*(int*)((byte*)vector + 12) != 0)
		{
			Module1.RemoveVectorRange(vector, (std.CharVector**)(*(int*)((byte*)vector + 12)), (std.CharVector**)(*(int*)((byte*)vector + 16)));
			Module1.DeallocateElements((NativeSpanHandle*)((byte*)vector + 8), (std.CharVector**)(*(int*)((byte*)vector + 12)), (uint)(*(int*)((byte*)vector + 20) - *(int*)((byte*)vector + 12) >> 2));
		}
		*(int*)((byte*)vector + 12) = 0;
		*(int*)((byte*)vector + 16) = 0;
		*(int*)((byte*)vector + 20) = 0;
	}

	/// <summary>
	/// _Ptr must point at _Count free slots. Existing elements are not shifted and vector's fields
	/// are not changed. Returns the slot after the last one written.
	/// </summary>
	internal static unsafe std.CharVector** InsertVectorRange(std.BufferPtrVector* vector, std.CharVector** _Ptr, uint _Count, std.CharVector** _Val)
	{
		Module1.UninitializedFill(_Ptr, _Count, _Val, (NativeSpanHandle*)((byte*)vector + 8));
		return (std.CharVector**)((byte*)_Ptr + (int)(_Count * 4U));
	}

	/// <summary>
	/// Each slot gets the same pointer value read from _Val.
	/// </summary>
	internal static unsafe void UninitializedFill(std.CharVector** _Ptr, uint _Count, std.CharVector** _Val, NativeSpanHandle* allocator)
	{
		for (uint i = 0U; i < _Count; i += 1U)
		{
			*(int*)((byte*)_Ptr + (int)(i * 4U)) = *(int*)_Val;
		}
	}

	internal static unsafe NativeSpanHandle* IdentitySpanHandle(NativeSpanHandle* handle)
	{
		return handle;
	}
}
