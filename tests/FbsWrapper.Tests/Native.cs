using System;

namespace FbsWrapper.Tests
{
    /// <summary>
    /// Native memory for the tests, from Module1.AllocateMemory as the code's own objects.
    /// </summary>
    internal static unsafe class Native
    {
        internal static byte* Zeroed(uint size)
        {
            byte* memory = (byte*)Module1.AllocateMemory(size);
            for (uint i = 0; i < size; i++)
            {
                memory[i] = 0;
            }
            return memory;
        }

        internal static char* Text(string text)
        {
            char* chars = (char*)Zeroed((uint)(text.Length + 1) * 2);
            for (int i = 0; i < text.Length; i++)
            {
                chars[i] = text[i];
            }
            return chars;
        }
    }
}
