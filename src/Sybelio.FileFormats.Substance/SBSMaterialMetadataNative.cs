/*
 * Mirrors, field for field, the native structures that the library's entry points take and return,
 * so field order and types must keep matching the native side. Pointers stay raw IntPtr values
 * into native memory, and each array pointer sits beside an int field that holds a count.
 */
using System;

namespace Sybelio.FileFormats.Substance
{
    /// <summary>
    /// Pack = 8 aligns fields to at most eight bytes. In a 64-bit process Label sits at offset 0,
    /// OutputsCount at 8 and Outputs at 16, leaving four bytes of padding after each int that
    /// precedes a pointer.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 8)]
    struct SBSMaterialMetadataNative
    {
        public IntPtr Label;
        public int OutputsCount;
        public IntPtr Outputs;
        public IntPtr PakageUrl;
        public int PresetsCount;

        public IntPtr Presets;

        public int InputsCount;

        public IntPtr Inputs;
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 8)]
    struct SBSInputMetadataNative
    {
        public uint ID;
        public int Type;
        public int GuiWidget;
        public int EnumValuesCount;
        public IntPtr Group;
        public IntPtr Label;
        public IntPtr ValueAsString;
        public IntPtr MinValue;
        public IntPtr MaxValue;
        public float SliderStep;

        /// <summary>
        /// A bool field marshals by default as a four-byte value, not as one byte.
        /// </summary>
        public bool SliderClamp;
        public IntPtr EnumValues;
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 8)]
    struct SBSMaterialInputEnumValueNative
    {
        public int Value;
        public IntPtr Label;
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 8)]
    struct SBSOutputMetadataNative
    {
        public uint ID;
        public IntPtr Type;
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 8)]
    struct SBSPresetNative
    {
        public IntPtr Label;
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 8)]
    struct SBSMaterialInputNative
    {
        public UInt32 ID;
        /// <summary>
        /// Marshalled as an ANSI character pointer because the struct gives no CharSet.
        /// </summary>
        public string Value;
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 8)]
    struct SBSFileMetadataNative
    {
        public int MaterialsCount;
        public IntPtr Materials;
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 8)]
    struct SBSOutputImageNative
    {
        public uint OutputID;
        public uint Width;
        public uint Height;
        public int Size;
        public IntPtr Data;
    }
}
