/*
 * Declares three small enums: the choice between binary and XML serialization, the kinds of text
 * input a validator can check, and single versus multi input language.
 */
using System;

namespace Dormenia.Common
{
    public enum SerializeMode
    {
        Binary,
        Xml
    }

    public enum ValidationTypes
    {
        PositiveDecimal,
        Decimal,
        PositiveNonDecimal,
        NonDecimal,
        DatesDDMMYYYY,
        DatesDDMMYY,
        DatesDD_MMM_YYYY,
        Email,
        IPAddress,
        MACAddress,
        URL,
        HEX,
        Telephone,
        KeySerialNumber
    }
}

namespace Dormenia.Common.Enums
{
    public enum EnumInputLanguageType
    {
        Single,
        Multi
    }

}
