/*
 * A text entry tagged with a TextStatusType and an integer Idx.
 */
namespace Ralvitra.Services.Model
{
    public class TextStatus
    {
        public TextStatusType Type { get; set; }
        public int Idx { get; set; }
        public string Text { get; set; }
    }
}
