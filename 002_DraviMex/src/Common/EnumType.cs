/*
 * Nests three enums in one static class: a settings option, two sort directions and two column
 * choices.
 */
namespace DraviMex.Common
{
    public static class EnumType
    {
        public enum UserSettingsOption
        {
            Credentials
        }

        public enum SortDirection
        {
            ASC,
            DESC
        }

        public enum Column
        {
            ListName,
            EstimatedTotal
        }
    }
}
