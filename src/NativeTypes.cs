/*
 * Gives Module1's native pointers distinct memberless types, so only each StructLayout Size
 * carries meaning: sizeof and pointer steps over a value then span the whole native object, while
 * its fields are reached by raw byte offsets. The nested namespaces mirror the C++ ones, and the
 * two enums supply the values that the XML code compares against.
 */
using System.Runtime.InteropServices;

// Native C++ types, laid out as in a 32-bit process: each size is what the offsets that Module1
// reads imply; a type that nothing reads is a plain tag.
namespace pugi
{
	[StructLayout(LayoutKind.Sequential, Size = 20)]
	internal struct xml_attribute_struct { }

	/// <summary>
	/// Offsets the tree test relies on: 0 holds the page address with flag bits in its low 3, 12
	/// the parent, 16 the first child, 20 a link that wraps so the first child's reaches the last
	/// child, and 28 the first attribute.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 32)]
	internal struct xml_node_struct { }

	[StructLayout(LayoutKind.Sequential, Size = 12)]
	internal struct xml_parse_result { }

	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct xml_node { }

	[StructLayout(LayoutKind.Sequential, Size = 76)]
	internal struct xml_document { }

	internal enum xml_encoding
	{
		encoding_utf16_le,
		encoding_utf16_be,
		encoding_utf32_le,
		encoding_utf32_be
	}

	internal enum xml_node_type
	{
		node_document = 1,
		node_element = 2
	}
}

namespace pugi.impl
{
	internal struct utf16_counter { }

	internal struct utf16_writer { }

	/// <summary>
	/// The first node of a page starts 20 bytes in; 0 holds the root, 4 the previous page, 8 the
	/// next page, 12 the bytes in use, which reach 32768 after 1024 nodes of 32 bytes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 20)]
	internal struct xml_memory_page { }

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct xml_allocator { }

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct gap { }

	/// <summary>
	/// Offset 12 holds where an error was found and offset 16 the status, which is 0 after a good
	/// scan and 9 for a bad DOCTYPE.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 20)]
	internal struct xml_parser { }

	[StructLayout(LayoutKind.Sequential, Size = 48)]
	internal struct xml_document_struct { }
}

namespace std
{
	[StructLayout(LayoutKind.Sequential, Size = 24)]
	internal struct CharVector { }

	[StructLayout(LayoutKind.Sequential, Size = 24)]
	internal struct BufferPtrVector { }

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct BufferPtrIterator { }

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct BufferPtrIteratorBase { }

	internal struct _Container_base_aux { }

	internal struct StringStream { }

	internal struct StringStreamBase { }

	internal struct VectorProxy { }

	internal struct VectorProxyBase { }

	internal struct StorageHolder { }

	internal struct Storage { }

	internal struct ProxyStorage { }

	internal struct OuterProxy { }

	internal struct MiddleProxy { }

	internal struct InnerProxy { }

	internal struct ProxyCore { }
}

namespace FbsWrapper
{
	/// <summary>
	/// Reference count at offset 12; the interface pointer given to AddRef, Release and
	/// DestroyRequestHandler points 48 bytes in.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 52)]
	internal struct CFbsRequestHandler { }

	[StructLayout(LayoutKind.Sequential, Size = 52)]
	internal struct StreamAdapter { }

	/// <summary>
	/// Offset 20 holds the output file's GCHandle, 24 to 47 the vector of pending buffers and 48
	/// the reference count; the interface pointer points 84 bytes in.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 88)]
	internal struct CDownloadHandler
	{
		[StructLayout(LayoutKind.Sequential, Size = 4)]
		internal struct AutoLock { }
	}

	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct IBrowserContext { }
}

internal struct NativeSpanHandle { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct CefBase { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct CefRequestHandler { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct CefReadHandler { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct CefDownloadHandler { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct CefResponse { }

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct CefRequest { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct CefRefCount { }

[StructLayout(LayoutKind.Sequential, Size = 24)]
internal struct CefCriticalSection { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct GCHandleRef { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct StreamHandle { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct HandleBase { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct NativeVectorHandle { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct ResponseHolder { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct DownloadHolder { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct StreamAdapterHolder { }

[StructLayout(LayoutKind.Sequential, Size = 12)]
internal struct NativeStringHandle { }

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct ListItem { }
