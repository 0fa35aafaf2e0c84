/*
 * Holds a single static setting that is shared across the whole process and stays null until
 * something assigns it.
 */
namespace Dormenia.Common.Entities
{
    public  class servicesettings
    {
        public static string WCFServiceIP { get; set; }
    }
}
