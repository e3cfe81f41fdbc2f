// Stand-in for the mshtml interop assembly: the one script element interface the app casts a
// browser DOM element to. No COM object implements it here.
namespace mshtml
{
    public interface IHTMLScriptElement
    {
        string text { get; set; }
    }
}
