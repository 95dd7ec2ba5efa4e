/*
 * Declares fixed-size value types that reserve blocks of native memory without exposing their
 * contents. Each struct uses sequential layout with an explicit Size, so its managed size is that
 * byte count however small its one private field is. The field's type only sets the struct's
 * alignment. Nested Union and Members types are type declarations, not fields, so they add nothing
 * to the size of the struct that encloses them.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

/// <summary>
/// Size=8 with a 2-byte short leaves 6 bytes of trailing padding, and the short makes the struct
/// 2-byte aligned, so it can sit at any even offset.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=8), NativeCppClass]
internal struct OBJECT_DATA
{
    private short value;
}

[StructLayout(LayoutKind.Sequential, Size=8), NativeCppClass]
internal struct _ACL
{
    private short value;
}

/// <summary>
/// UnsafeValueType marks the struct as containing an unmanaged array that might overflow. Only 4
/// bytes are declared here, and Size pads them out to 32.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=32), NativeCppClass, UnsafeValueType]
internal struct _DEV_BROADCAST_DEVICEINTERFACE_W
{
    private int value;
}

[StructLayout(LayoutKind.Sequential, Size=12), UnsafeValueType, NativeCppClass]
internal struct _DEV_BROADCAST_HDR
{
    private int value;
}

/// <summary>
/// The int names only the first 4 of the 16 reserved bytes; the other 12 are padding with no field
/// of their own.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=16), NativeCppClass, UnsafeValueType]
internal struct _GUID
{
    private int value;
}

[StructLayout(LayoutKind.Sequential, Size=32), NativeCppClass]
internal struct _OVERLAPPED
{
    /// <summary>
    /// The 8-byte long makes the struct 8-byte aligned, and Size pads it to 32 bytes; the nested
    /// Union takes up none of those bytes.
    /// </summary>
    private long value;
    
    [StructLayout(LayoutKind.Explicit, Size=8), NativeCppClass]
    internal struct Union
    {
        /// <summary>
        /// Explicit layout requires a FieldOffset on every instance field; with one field, this
        /// puts the long at the start of the 8-byte union.
        /// </summary>
        [FieldOffset(0)]
        private long value;
        
        [StructLayout(LayoutKind.Sequential, Size=8), NativeCppClass]
        internal struct Members
        {
            private int value;
        }
    }
}

[StructLayout(LayoutKind.Sequential, Size=24), NativeCppClass]
internal struct _SECURITY_ATTRIBUTES
{
    private long value;
}

[StructLayout(LayoutKind.Sequential, Size=40), NativeCppClass]
internal struct _SECURITY_DESCRIPTOR
{
    private long value;
}

[StructLayout(LayoutKind.Sequential, Size=32), UnsafeValueType, NativeCppClass]
internal struct _SP_DEVICE_INTERFACE_DATA
{
    private long value;
}

[StructLayout(LayoutKind.Sequential, Size=8), UnsafeValueType, NativeCppClass]
internal struct _SP_DEVICE_INTERFACE_DETAIL_DATA_W
{
    private int value;
}

[StructLayout(LayoutKind.Sequential, Size=32), UnsafeValueType, NativeCppClass]
internal struct _SP_DEVINFO_DATA
{
    private long value;
}

[StructLayout(LayoutKind.Sequential, Size=48), NativeCppClass]
internal struct _SYSTEM_INFO
{
    private long value;
    
    /// <summary>
    /// Unlike the 48-byte outer struct, this union is only 4 bytes, so its int field fills it
    /// exactly with no padding.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size=4), NativeCppClass]
    internal struct Union
    {
        [FieldOffset(0)]
        private int value;
        
        [StructLayout(LayoutKind.Sequential, Size=4), NativeCppClass]
        internal struct Members
        {
            private short value;
        }
    }
}

[StructLayout(LayoutKind.Sequential, Size=64), NativeCppClass]
internal struct _TP_CALLBACK_ENVIRON_V1
{
    private long value;
}

[StructLayout(LayoutKind.Sequential, Size=48), NativeCppClass]
internal struct _iobuf
{
    private long value;
}

[StructLayout(LayoutKind.Sequential, Size=8), NativeCppClass]
internal struct __crt_qualified_type
{
    private long value;
}

[StructLayout(LayoutKind.Sequential, Size=24), NativeCppClass]
internal struct info_block_t
{
    private long value;
}

[StructLayout(LayoutKind.Sequential, Size=16), NativeCppClass]
internal struct localeinfo_struct
{
    private long value;
}

[StructLayout(LayoutKind.Sequential, Size=24), NativeCppClass]
internal struct tagPROPVARIANT
{
    private long value;
    
    [StructLayout(LayoutKind.Explicit, Size=24), NativeCppClass, UnsafeValueType]
    internal struct Union
    {
        /// <summary>
        /// With explicit layout and Size=24, the 16 bytes after the long at offset 0 are padding.
        /// </summary>
        [FieldOffset(0)]
        private long value;
        
        [StructLayout(LayoutKind.Sequential, Size=24), NativeCppClass]
        internal struct Members
        {
            private long value;
            
            [StructLayout(LayoutKind.Explicit, Size=16), NativeCppClass]
            internal struct InnerUnion
            {
                [FieldOffset(0)]
                private long value;
            }
        }
    }
    
    /// <summary>
    /// Union2 repeats Union's layout exactly: 24 bytes, a long at offset 0, and the same nested
    /// types.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size=24), NativeCppClass, UnsafeValueType]
    internal struct Union2
    {
        [FieldOffset(0)]
        private long value;
        
        [StructLayout(LayoutKind.Sequential, Size=24), NativeCppClass]
        internal struct Members
        {
            private long value;
            
            [StructLayout(LayoutKind.Explicit, Size=16), NativeCppClass]
            internal struct InnerUnion
            {
                [FieldOffset(0)]
                private long value;
            }
        }
    }
}

[StructLayout(LayoutKind.Sequential, Size=24), NativeCppClass]
internal struct tagVARIANT
{
    private long value;
    
    [StructLayout(LayoutKind.Explicit, Size=24), NativeCppClass, UnsafeValueType]
    internal struct Union
    {
        [FieldOffset(0)]
        private long value;
        
        [StructLayout(LayoutKind.Sequential, Size=24), NativeCppClass]
        internal struct Members
        {
            private long value;
            
            [StructLayout(LayoutKind.Explicit, Size=16), NativeCppClass]
            internal struct InnerUnion
            {
                [FieldOffset(0)]
                private long value;
                
                /// <summary>
                /// InnerMembers has the same 16-byte size as InnerUnion, which holds a long
                /// followed by 8 bytes of padding.
                /// </summary>
                [StructLayout(LayoutKind.Sequential, Size=16), NativeCppClass]
                internal struct InnerMembers
                {
                    private long value;
                }
            }
        }
    }
    
    [StructLayout(LayoutKind.Explicit, Size=24), NativeCppClass, UnsafeValueType]
    internal struct Union2
    {
        [FieldOffset(0)]
        private long value;
        
        [StructLayout(LayoutKind.Sequential, Size=24), NativeCppClass]
        internal struct Members
        {
            private long value;
            
            [StructLayout(LayoutKind.Explicit, Size=16), NativeCppClass]
            internal struct InnerUnion
            {
                [FieldOffset(0)]
                private long value;
                
                [StructLayout(LayoutKind.Sequential, Size=16), NativeCppClass]
                internal struct InnerMembers
                {
                    private long value;
                }
            }
        }
    }
}

[StructLayout(LayoutKind.Sequential, Size=16), UnsafeValueType, NativeCppClass]
internal struct tagRECT
{
    private int value;
}

/// <summary>
/// usb_cmd_t reserves 64 bytes but has only 2-byte alignment from its short field, the largest
/// block here aligned that way.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=64), UnsafeValueType, NativeCppClass]
internal struct usb_cmd_t
{
    private short value;
}
