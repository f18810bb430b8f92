/*
 * The MAPI property types that descriptions map CLR types to, with MAPI's numbers; they form the
 * low 16 bits of a property tag. 0 stands for no type.
 */
namespace caltevia.Common.MAPI
{
    public enum MAPIPropertyType
    {
        PT_SHORT = 0x0002,
        PT_LONG = 0x0003,
        PT_FLOAT = 0x0004,
        PT_DOUBLE = 0x0005,
        PT_CURRENCY = 0x0006,
        PT_BOOLEAN = 0x000B,
        PT_LONGLONG = 0x0014,
        PT_UNICODE = 0x001F,
        PT_SYSTIME = 0x0040
    }
}
