/*
 * Lists the kinds of setting; the values are numbered from zero in the order listed, so reordering
 * them changes their numbers.
 */
namespace DraviLia.Settings
{
    public enum SettingTypes
    {
        Boolean,
        Integer,
        Text,
        Hexadecimal,
        Password,
        File,
        Directory,
        Combo,
        RadioGroup,
        ListOfStrings,
        ReadOnlyText,
        CustomControl,
        InternalBoolean,
        InternalInteger,
        InternalText
    }
}
