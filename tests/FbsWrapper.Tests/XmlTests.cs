/*
 * Exercises the XML helpers on native buffers: UTF-32, byte and codepoint conversion to UTF-16,
 * byte order mark skipping, in-place text compaction, DOCTYPE scanning and its error reports,
 * parse results and encoding checks, and the node and attribute tree built across memory pages.
 */
using pugi;
using pugi.impl;
using Xunit;

namespace FbsWrapper.Tests
{
    public unsafe class XmlTests
    {
        [Fact]
        public void ConvertsToUtf16()
        {
            // The inputs are byte-swapped, and 0x1F600 needs a surrogate pair: 0x1F600 - 0x10000 =
            // 0xF600, high 0xD800 + (0xF600 >> 10) = 0xD83D, low 0xDC00 + (0xF600 & 0x3FF) =
            // 0xDE00, so 3 units in all.
            uint* utf32 = stackalloc uint[] { Module1.SwapBytes32('A'), Module1.SwapBytes32(0x1F600) };
            ushort* output = stackalloc ushort[4];
            Assert.Equal(3U, Module1.CountUtf16FromUtf32Swapped(utf32, 2, 0, default(utf16_counter)));
            Assert.True(Module1.WriteUtf16FromUtf32Swapped(utf32, 2, output, default(utf16_writer)) == output + 3);
            Assert.Equal(new ushort[] { 'A', 0xD83D, 0xDE00 }, new[] { output[0], output[1], output[2] });

            byte* bytes = stackalloc byte[] { (byte)'h', 0xE9 };
            Assert.Equal(2U, Module1.CountUtf16FromUtf8(bytes, 2, 0, default(utf16_counter)));
            // The byte writer widens each byte to one unit, so 0xE9 becomes 0x00E9.
            Assert.True(Module1.WriteUtf16FromBytes(bytes, 2, output, default(utf16_writer)) == output + 2);
            Assert.Equal(new ushort[] { 'h', 0xE9 }, new[] { output[0], output[1] });

            Assert.True(Module1.WriteUtf16Codepoint(output, 0x20AC) == output + 1);
            // 0x20AC is below 0x10000 and takes one unit; 0x10000 gives 0xD800, 0xDC00 because its
            // offset from 0x10000 is 0.
            Assert.True(Module1.WriteUtf16Codepoint(output, 0x10000) == output + 2);
            Assert.Equal(new ushort[] { 0xD800, 0xDC00 }, new[] { output[0], output[1] });

            char* text = Native.Text("\uFEFF\uFEFFx");
            // Only a mark at the pointer itself is skipped, one at a time; text + 2 points at 'x'
            // and comes back unchanged.
            Assert.True(Module1.SkipUtf16ByteOrderMark(text) == text + 1);
            Assert.True(Module1.SkipUtf16ByteOrderMark(text + 2) == text + 2);
        }

        [Fact]
        public void CompactsTextInPlace()
        {
            char* text = Native.Text("xxHELLOyyyWORLD");
            // The gap tracks removed characters: advancing by 2 at the start drops "xx", advancing
            // by 3 at offset 7 drops "yyy", and the commit at offset 15 moves the kept text left
            // and returns text + 10.
            gap* g = Module1.ResetGap((gap*)Native.Zeroed(8));
            char* s = text;
            Module1.AdvanceGap(g, &s, 2);
            s = text + 7;
            Module1.AdvanceGap(g, &s, 3);
            char* end = Module1.CommitGap(g, text + 15);
            Assert.Equal("HELLOWORLD", new string(text, 0, (int)(end - text)));
            Assert.True(Module1.CommitGap(Module1.ResetGap(g), text + 4) == text + 4);
        }

        [Fact]
        public void SkipsDoctypeToItsClosingBracket()
        {
            const string doctype = "<!DOCTYPE r [<!ELEMENT r (a|b)> <!-- > --> <?pi > ?> <![ a <![ b ]]> > ]]> 'x>' \"y>\"]>";
            char* text = Native.Text(doctype + "<r/>");
            xml_parser* parser = (xml_parser*)Native.Zeroed(20);
            // Brackets, comments, processing instructions, nested conditional sections and quoted
            // strings may contain '>' without ending the DOCTYPE; the result points at its final
            // '>'.
            Assert.True(Module1.ScanTagEnd(parser, text, '>') == text + doctype.Length - 1);
            Assert.Equal(0, *(int*)((byte*)parser + 16));
        }

        [Theory]
        [InlineData("<!DOCTYPE r 'open", '>', 17)]
        [InlineData("<!DOCTYPE r <x>>", '>', 12)]
        [InlineData("<!DOCTYPE r <!-- open", '>', 21)]
        [InlineData("<!DOCTYPE r <?pi", '>', 16)]
        [InlineData("<!DOCTYPE r <![ open", '>', 20)]
        [InlineData("<!DOCTYPE r <!ELEMENT", '>', 21)]
        [InlineData("<!DOCTYPE r", ']', 11)]
        public void ReportsBadDoctype(string doctype, char endch, int offset)
        {
            // Each case yields null, status 9 and the error position; "<!DOCTYPE r <x>>" fails at
            // offset 12, the '<' of "<x", while unterminated cases fail at their end.
            char* text = Native.Text(doctype);
            xml_parser* parser = (xml_parser*)Native.Zeroed(20);
            Assert.True(Module1.ScanTagEnd(parser, text, endch) == null);
            Assert.Equal(9, *(int*)((byte*)parser + 16));
            Assert.Equal((int)(text + offset), *(int*)((byte*)parser + 12));
        }

        [Fact]
        public void ReportsParseResultAndEncodings()
        {
            // A freshly reset result is not a success; setting the status at offset 0 to 0 makes
            // it one.
            xml_parse_result* result = Module1.ResetParseResult((xml_parse_result*)Native.Zeroed(12));
            Assert.False(Module1.IsParseSuccess(result));
            *(int*)result = 0;
            Assert.True(Module1.IsParseSuccess(result));

            Assert.Equal(xml_encoding.encoding_utf16_le, Module1.DetectEncoding());
            Assert.True(Module1.AreEquivalentEncodings(xml_encoding.encoding_utf32_be, xml_encoding.encoding_utf32_le));
            Assert.False(Module1.AreEquivalentEncodings(xml_encoding.encoding_utf16_le, xml_encoding.encoding_utf32_le));

            byte* buffer = Native.Zeroed(10);
            buffer[6] = 0xFF;
            // For UTF-16 with 7 bytes, a zero unit is written at bytes 6 and 7 and 8 is returned;
            // for UTF-32 byte 6 is left as is and 7 is returned.
            Assert.Equal(8U, Module1.ZeroTerminateBuffer(buffer, 7, xml_encoding.encoding_utf16_be));
            Assert.Equal(0, *(short*)(buffer + 6));
            buffer[6] = 0xFF;
            Assert.Equal(7U, Module1.ZeroTerminateBuffer(buffer, 7, xml_encoding.encoding_utf32_le));
            Assert.Equal(0xFF, buffer[6]);
        }

        [Fact]
        public void BuildsNodeTreeAcrossPages()
        {
            xml_document* document = Module1.ResetDocumentState((xml_document*)Native.Zeroed(76));
            xml_node_struct* root = (xml_node_struct*)(*(int*)document);
            xml_allocator* alloc = (xml_allocator*)((byte*)root + 32);
            // The root's link at offset 20 starts out pointing at the root itself.
            Assert.Equal((int)root, *(int*)((byte*)root + 20));
            Assert.False(Module1.ContainsElementInChain(root));

            xml_node_struct* first = Module1.AppendNewNode(root, alloc, xml_node_type.node_document);
            xml_node_struct* last = first;
            // A page holds 1024 nodes of 32 bytes: the 1025th opens a second page.
            for (int i = 1; i < 1025; i++)
            {
                last = Module1.AppendNewNode(root, alloc, xml_node_type.node_element);
            }
            int firstPage = *(int*)first & ~7;
            int secondPage = *(int*)last & ~7;
            Assert.NotEqual((int)((byte*)document + 8), firstPage);
            Assert.Equal(firstPage + 20, (int)first);
            Assert.Equal(secondPage + 20, (int)last);
            // 1025 nodes take two pages, linked both ways, and the first page counts 1024 × 32 =
            // 32768 bytes in use.
            Assert.Equal(secondPage, *(int*)(firstPage + 8));
            Assert.Equal(firstPage, *(int*)(secondPage + 4));
            Assert.Equal(32768, *(int*)(firstPage + 12));
            Assert.Equal((int)root, *(int*)firstPage);
            Assert.Equal((int)first, *(int*)((byte*)root + 16));
            Assert.Equal((int)last, *(int*)((byte*)first + 20));
            Assert.Equal((int)root, *(int*)((byte*)last + 12));
            // first is a document node: the element is found along its next siblings.
            Assert.True(Module1.ContainsElementInChain(first));

            xml_attribute_struct* a = Module1.AppendNewAttribute(last, alloc);
            xml_attribute_struct* b = Module1.AppendNewAttribute(last, alloc);
            // The first attribute is at offset 28 of the node; the wrapping link at 12 of a
            // two-attribute list points each attribute at the other.
            Assert.Equal((int)a, *(int*)((byte*)last + 28));
            Assert.Equal((int)b, *(int*)((byte*)a + 16));
            Assert.Equal((int)b, *(int*)((byte*)a + 12));
            Assert.Equal((int)a, *(int*)((byte*)b + 12));
            // The attribute's header word equals the page address exactly, with no flag bits.
            Assert.Equal(secondPage, *(int*)b);

            Module1.DestroyDocument(document);
            Assert.Equal(0, *(int*)document);
        }
    }
}
