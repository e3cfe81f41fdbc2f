/*
 * Observable tag name and color, for binding; each setter sends a change notice for its key, and
 * the constructor assigns through those setters.
 */
using AppKit;
using Foundation;

namespace VD.Mac.CollectionViews.Tags
{
    [Register("TagModel")]
    public class TagModel : NSObject
    {
        string tagName;
        NSColor tagColor;


        [Export("TagName")]
        public string TagName
        {
            get { return tagName; }
            set
            {
                WillChangeValue("TagName");
                tagName = value;
                DidChangeValue("TagName");
            }
        }

        [Export("TagColor")]
        public NSColor TagColor
        {
            get { return tagColor; }
            set
            {
                WillChangeValue("TagColor");
                tagColor = value;
                DidChangeValue("TagColor");
            }
        }

        public TagModel(string name, NSColor color)
        {
            TagName = name;
            TagColor = color;
        }

    }
}
