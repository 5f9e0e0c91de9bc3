/*
 * Finds bookmark comments in a text view and turns each one into a named entry whose span follows
 * later edits. ProcessView searches the buffer's current snapshot for the whole word BMK. It keeps
 * only hits that sit directly after the language's line-comment marker, either touching it or
 * after a single space, and uses the rest of that line as the name. Each call clears
 * NamedBookmarks and rebuilds it.
 */
using System;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Operations;
using System.Collections.ObjectModel;
using Microsoft.VisualStudio.Text.Editor;

namespace SyvoRix.VELSAZA.CodeMap
{
    /// <summary>
    /// Pairs a bookmark's name with a span that tracks the marker text through buffer edits.
    /// </summary>
    public class CodeMapNamedBookmark
    {
        public ITrackingSpan TrackingSpan { get; set; }
        public String Name { get; set; }

        public CodeMapNamedBookmark(String name, ITrackingSpan trackingSpan)
        {
            this.Name = name;
            this.TrackingSpan = trackingSpan;
        }
    }

    class CodeMapNamedBookmarks
    {
        public Collection<CodeMapNamedBookmark> NamedBookmarks { get; set; }
        ITextView _textView;
        ITextSearchService _textSearchService;
        Boolean _isVB;

        public CodeMapNamedBookmarks(ITextView textView, ITextSearchService textSearchService, Boolean isVB)
        {
            _textView = textView;
            _textSearchService = textSearchService;
            _isVB = isVB;
            this.NamedBookmarks = new Collection<CodeMapNamedBookmark>();
        }

        public void ProcessView()
        {
            this.NamedBookmarks.Clear();
            String candidate = String.Empty;
            // VB comments start with an apostrophe, so the marker width is 1 instead of 2. All
            // span arithmetic below depends on this length.
            String comment = this._isVB ? "'" : "//";
            ITextSnapshot textSnapshot = _textView.TextBuffer.CurrentSnapshot;
            FindData findData = new FindData("BMK", textSnapshot);
            findData.FindOptions = FindOptions.WholeWord;
            Collection<SnapshotSpan> results = _textSearchService.FindAll(findData);
            if (results.Count > 0)
            {
                foreach (SnapshotSpan s in results)
                {
                    SnapshotSpan? possible = null;
                    try
                    {
                        // Widens the hit leftward by the marker width to test for the touching
                        // form, such as //BMK. The constructor throws when the start would fall
                        // before the buffer start, for example when BMK is at position 0. The
                        // empty catch then leaves possible null, and the hit is dropped without
                        // trying the spaced form.
                        possible = new SnapshotSpan(s.Snapshot, s.Start.Position - comment.Length, s.Length + comment.Length);
                    }
                    catch { }

                    if (possible.HasValue)
                    {
                        String possibleCandidate = possible.Value.GetText();
                        if (!possibleCandidate.StartsWith(comment))
                        {
                            possible = null;
                            try
                            {
                                // Second try, one character further left, for the form with
                                // exactly one space, such as // BMK. Two or more spaces do not
                                // match.
                                possible = new SnapshotSpan(s.Snapshot, s.Start.Position - comment.Length - 1, s.Length + comment.Length + 1);
                            }
                            catch { }
                            if (possible.HasValue)
                            {
                                possibleCandidate = possible.Value.GetText();
                                if (possibleCandidate.StartsWith(comment + " "))
                                {
                                    candidate = comment + " BMK";
                                }
                                else
                                {
                                    possible = null;
                                }
                            }
                        }
                        else
                        {
                            candidate = comment + "BMK";
                        }

                        if (possible != null)
                        {
                            // EdgeExclusive keeps the span from growing when text is typed at
                            // either edge.
                            ITrackingSpan ts = textSnapshot.CreateTrackingSpan(possible.Value.Span, SpanTrackingMode.EdgeExclusive);
                            ITextSnapshotLine line = textSnapshot.GetLineFromPosition(possible.Value.Span.Start);
                            String lineString = line.GetText();

                            // The name is the line text after the first case-insensitive
                            // occurrence of the marker on that line. Example: the line '    //BMK
                            // Save' gives index 4, position 9 and title ' Save', with the leading
                            // space kept. A line that ends right after the marker fails the length
                            // test, so nothing is added for it.
                            int position = lineString.IndexOf(candidate, StringComparison.CurrentCultureIgnoreCase);
                            position += candidate.Length;
                            if (position >= 0 && lineString.Length >= position + 1)
                            {
                                String title = lineString.Substring(position);
                                this.NamedBookmarks.Add(new CodeMapNamedBookmark(title, ts));
                            }
                        }
                    }
                }
            }

        }
    }
}
