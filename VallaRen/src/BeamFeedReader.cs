/*
 * Passes each key through unchanged, replacing the feed reader's processing step with an identity.
 */
using com.bramero.logging;


namespace com.bramero
{
    namespace feeds
    {
        public class BeamFeedReader : FeedReader
        {
            override public string process(string key)
            {
                return key;
            }
        }
    }
}
