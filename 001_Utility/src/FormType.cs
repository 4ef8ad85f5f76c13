/*
 * String codes for form types, and for whether a form template is saved or submitted.
 */
namespace Utility
{
    public struct FormType
    {
        public static readonly string DAILY_LOG = "DAILY_LOG";
        public static readonly string DEV_ADVICE = "DEV_ADVICE";
    }

    public struct FormTemplateStatus
    {
        public static readonly string Save = "0";
        public static readonly string Submit = "1";
    }
}
