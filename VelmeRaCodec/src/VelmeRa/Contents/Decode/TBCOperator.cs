/*
 * Replays a recorded list of BackControlDataFrame records onto a WPF ScrollViewer and MediaElement
 * for a given time on the recording's clock. Each frame carries an event code, the recording time
 * it happened at (RecordTime), the media position it set (PlayTime) and the scroll offsets (Left,
 * Top). To restore a time the code picks the last frame at or before it, applies that frame's
 * scroll offsets, and rebuilds the media position: a play is extended by the time elapsed since
 * it, a pause keeps PlayTime, a stop resets to zero, and a seek takes its mode from the nearest
 * earlier play, pause or stop. The searches assume frames ordered by ascending RecordTime, and
 * frames with RecordTime ≤ 0 form a leading run that PreOperation applies before playback.
 * LastIndex and LastPlayState persist across calls so repeated ticks on the same frame do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;

using VelmeRaCodec.VelmeRa.Contents.Data;


namespace VelmeRa.Contents.Decode
{
    public class TBCOperator
    {
        public IList<BackControlDataFrame> BcdList { get; private set; }
        /// <summary>
        /// Captured once in the constructor; the searches loop to this count, so the list must not
        /// change length afterwards.
        /// </summary>
        public int BcdCount { get; private set; }

        /// <summary>
        /// Starts at 0, so a first non-seek OperationRangeMilli call that resolves to frame 0
        /// applies nothing.
        /// </summary>
        public int LastIndex { get; private set; }
        /// <summary>
        /// Updated by the index-based restore paths and by PreOperation; the frame-based and
        /// final-restore paths leave it as it was.
        /// </summary>
        public BCE_TYPE LastPlayState { get; private set; }

        public TBCOperator(IList<BackControlDataFrame> bcdlist)
        {
            BcdList = bcdlist;
            BcdCount = bcdlist.Count;

            LastIndex = 0;
            LastPlayState = BCE_TYPE.BC_NONE;
        }

        // >> Static Function ---------------------------------
        public static int GetFilalPosition(IList<BackControlDataFrame> bcdlist, int rectime)
        {
            if (bcdlist == null || bcdlist.Count == 0)
            {
                return 0;
            }

            BackControlDataFrame operation = bcdlist[bcdlist.Count - 1];
            switch (operation.Event)
            {
                case (int)BCE_TYPE.VC_PLAY:
                    var subtime = Math.Max(rectime - operation.RecordTime, 0);
                    return operation.PlayTime + subtime;
                case (int)BCE_TYPE.VC_PAUSE:
                    return operation.PlayTime;
                case (int)BCE_TYPE.VC_STOP:
                    return 0;
                case (int)BCE_TYPE.VC_SEEK:
                    // Looks back for the nearest play, pause or stop; after a play the media kept
                    // running past the seek, so elapsed time is added to the seek's PlayTime. With
                    // none found, the seek's PlayTime stands.
                    for (var i = bcdlist.Count - 2; i >= 0; i--)
                    {
                        var prevope = bcdlist[i];
                        if (VideoEventOtherSeek(prevope))
                        {
                            switch (prevope.Event)
                            {
                                case (int)BCE_TYPE.VC_PLAY:
                                    var seeksubtime = Math.Max(rectime - operation.RecordTime, 0);
                                    return operation.PlayTime + seeksubtime;
                                case (int)BCE_TYPE.VC_PAUSE:
                                case (int)BCE_TYPE.VC_STOP:
                                    return operation.PlayTime;
                            }

                            break;
                        }
                    }

                    return operation.PlayTime;
            }

            return -1;
        }

        private static bool VideoEventOtherSeek(BackControlDataFrame operation)
        {
            switch (operation.Event)
            {
                case (int)BCE_TYPE.VC_PLAY:
                case (int)BCE_TYPE.VC_PAUSE:
                case (int)BCE_TYPE.VC_STOP:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the PlayTime of the last frame in the leading run with RecordTime ≤ 0, or 0 if
        /// there is no such run.
        /// </summary>
        public static int GetPrePosition(IList<BackControlDataFrame> bcdlist)
        {
            if (bcdlist == null || bcdlist.Count == 0)
            {
                return 0;
            }

            int position = 0;
            for (int i = 0; i < bcdlist.Count; i++)
            {
                BackControlDataFrame operation = bcdlist[i];
                if (operation.RecordTime > 0)
                {
                    break;
                }
                else
                {
                    position = operation.PlayTime;
                }
            }

            return position;
        }

        public int GetFilalPosition(int rectime)
        {
            return GetFilalPosition(this.BcdList, rectime);
        }


        /// <summary>
        /// Applies in order every leading frame with RecordTime ≤ 0, so the last of them decides
        /// the final position and state. Operation does not test for null, so scroll and media must
        /// be non-null when those frames hold the matching events; it only sets Position and never
        /// calls Play, Pause or Stop.
        /// </summary>
        public void PreOperation(ScrollViewer scroll, MediaElement media)
        {
            if (BcdList == null || BcdList.Count == 0)
            {
                return;
            }

            int prelast = 0;
            for (int i = 0; i < BcdList.Count; i++)
            {
                var operation = BcdList[i];
                if (operation.RecordTime > 0)
                {
                     break;
                }

                prelast++;
            }

            var prebcdlist = BcdList.Take(prelast).ToList();
            Operation(scroll, media, prebcdlist);
        }

        /// <summary>
        /// current is a recording time in ms. The frame chosen is the first with that exact
        /// RecordTime, else the one before the first later frame (frame 0 if current precedes them
        /// all), else the last. Example: RecordTimes 0, 1000, 3000 with current 2000 pick frame 1;
        /// with 5000, frame 2.
        /// </summary>
        public void OperationRangeMilli(ScrollViewer scroll, MediaElement media, int current, bool isseek)
        {
            if (BcdList == null || BcdList.Count == 0)
            {
                return;
            }
            int lastindex = -1;
            for (int i = 0; i < BcdCount; i++)
            {
                if (lastindex < 0)
                {
                    if (BcdList[i].RecordTime == current)
                    {
                        lastindex = i;
                    }
                    else if (BcdList[i].RecordTime > current)
                    {
                        lastindex = Math.Max(i - 1, 0);
                    }
                }
                if (lastindex >= 0)
                {
                    break;
                }
            }

            if (lastindex < 0)
            {
                lastindex = BcdCount - 1;
            }
            // A frame is applied only when the choice changed or a seek forces it; during a seek
            // isplaystate is false, so position and state are set but Play, Pause or Stop is not
            // called.
            if (lastindex < BcdCount && (LastIndex != lastindex || isseek))
            {
                RestoreOperation(scroll, media, lastindex, current, !isseek);
                LastIndex = lastindex;
            }
        }

        /// <summary>
        /// Same search as the overload above but with no controls: it always records LastIndex and
        /// returns the chosen frame with PlayTime rebuilt for current, or
        /// default(BackControlDataFrame) when there are no frames.
        /// </summary>
        public BackControlDataFrame OperationRangeMilli(int current)
        {
            if (BcdCount == 0)
            {
                return default(BackControlDataFrame);
            }
            int lastindex = -1;
            for (int i = 0; i < BcdCount; i++)
            {
                if (lastindex < 0)
                {
                    if (BcdList[i].RecordTime == current)
                    {
                        lastindex = i;
                    }
                    else if (BcdList[i].RecordTime > current)
                    {
                        lastindex = Math.Max(i - 1, 0);
                    }
                }
                if (lastindex >= 0)
                {
                    break;
                }
            }

            if (lastindex < 0)
            {
                lastindex = BcdCount - 1;
            }
            LastIndex = lastindex;

            return RestoreOperation(lastindex, current);
        }

        /// <summary>
        /// Scroll events set both offsets from the frame; seek events move the position without
        /// touching LastPlayState.
        /// </summary>
        private void Operation(ScrollViewer scroll, MediaElement media, IList<BackControlDataFrame> opelist)
        {
            foreach (BackControlDataFrame operation in opelist)
            {
                switch (operation.Event)
                {
                    case (int)BCE_TYPE.VC_PLAY:
                        media.Position = TimeSpan.FromMilliseconds(operation.PlayTime);
                        LastPlayState = (BCE_TYPE)operation.Event;
                        break;
                    case (int)BCE_TYPE.VC_PAUSE:
                    case (int)BCE_TYPE.VC_STOP:
                        media.Position = TimeSpan.FromMilliseconds(operation.PlayTime);
                        LastPlayState = (BCE_TYPE)operation.Event;
                        break;
                    case (int)BCE_TYPE.VC_SEEK:
                        media.Position = TimeSpan.FromMilliseconds(operation.PlayTime);
                        break;
                    case (int)BCE_TYPE.SC_LEFT:
                    case (int)BCE_TYPE.SC_TOP:
                    case (int)BCE_TYPE.SC_BOTH:
                        scroll.ScrollToHorizontalOffset(operation.Left);
                        scroll.ScrollToVerticalOffset(operation.Top);
                        break;
                }
            }
        }

        /// <summary>
        /// Scroll offsets are applied for every event type, so each frame's Left and Top must hold
        /// the view's offsets at that time; with media null only the scroll is restored. A play
        /// position is PlayTime plus the time since the frame, e.g. PlayTime 2000, RecordTime 5000
        /// and rectime 6500 give 3500 ms.
        /// </summary>
        private void RestoreOperation(ScrollViewer scroll, MediaElement media, int index, int rectime, bool isplaystate)
        {
            BackControlDataFrame operation = BcdList[index];

            if (scroll != null)
            {
                scroll.ScrollToHorizontalOffset(operation.Left);
                scroll.ScrollToVerticalOffset(operation.Top);
            }

            if (media == null)
            {
                return;
            }

            var ope = (BCE_TYPE)operation.Event;
            switch (ope)
            {
                case BCE_TYPE.VC_PLAY:
                    int subtime = Math.Max(rectime - operation.RecordTime, 0);
                    media.Position = TimeSpan.FromMilliseconds(operation.PlayTime + subtime);

                    System.Console.WriteLine("Play posi : {0}", media.Position);

                    LastPlayState = ope;
                    if (isplaystate)
                    {
                        media.Play();
                    }
                    break;
                case BCE_TYPE.VC_PAUSE:
                    media.Position = TimeSpan.FromMilliseconds(operation.PlayTime);

                    System.Console.WriteLine("Pause posi : {0}", media.Position);

                    LastPlayState = ope;
                    if (isplaystate)
                    {
                        media.Pause();
                    }
                    break;
                case BCE_TYPE.VC_STOP:
                    media.Position = TimeSpan.Zero;
                    LastPlayState = ope;
                    if (isplaystate)
                    {
                        media.Stop();
                    }
                    break;
                case BCE_TYPE.VC_SEEK:
                    var playInfo = GetCurrentPlayInfo(index, rectime);
                    media.Position = playInfo.Item1;
                    LastPlayState = playInfo.Item2;

                    if (isplaystate)
                    {
                        switch (playInfo.Item2)
                        {
                            case BCE_TYPE.VC_PLAY:
                                media.Play();
                                break;
                            case BCE_TYPE.VC_PAUSE:
                                media.Pause();
                                break;
                            case BCE_TYPE.VC_STOP:
                                media.Stop();
                                break;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// This writes into a copy of the frame taken from BcdList, so the recorded PlayTime stays
        /// as it was for later calls.
        /// </summary>
        private BackControlDataFrame RestoreOperation(int index, int rectime)
        {
            BackControlDataFrame operation = BcdList[index];
            var ope = (BCE_TYPE)operation.Event;
            switch (ope)
            {
                case BCE_TYPE.VC_PLAY:
                    int subtime = Math.Max(rectime - operation.RecordTime, 0);
                    operation.PlayTime += subtime;
                    LastPlayState = ope;
                    break;
                case BCE_TYPE.VC_PAUSE:
                    LastPlayState = ope;
                    break;
                case BCE_TYPE.VC_STOP:
                    operation.PlayTime = 0;
                    LastPlayState = ope;
                    break;
                case BCE_TYPE.VC_SEEK:
                    var playInfo = GetCurrentPlayInfo(index, rectime);
                    operation.PlayTime = (int)playInfo.Item1.TotalMilliseconds;
                    LastPlayState = playInfo.Item2;
                    break;
            }

            return operation;
        }

        /// <summary>
        /// Walks back from the frame before index to the nearest play, pause or stop. Example: PLAY
        /// at RecordTime 0, then SEEK at RecordTime 4000 with PlayTime 10000, and crectime 6000
        /// give 12000 ms and VC_PLAY. A stop still yields the seek's PlayTime, not zero; with no
        /// earlier such frame the seek's own PlayTime and VC_SEEK come back, so callers start no
        /// playback.
        /// </summary>
        private Tuple<TimeSpan, BCE_TYPE> GetCurrentPlayInfo(int index, int crectime)
        {
            var operation = BcdList[index];
            for (int i = index - 1; i >= 0; i--)
            {
                var prevope = BcdList[i];
                var eventType = (BCE_TYPE)prevope.Event;
                switch (eventType)
                {
                    case BCE_TYPE.VC_PLAY:
                        int subtime = Math.Max(crectime - operation.RecordTime, 0);
                        return new Tuple<TimeSpan, BCE_TYPE>(TimeSpan.FromMilliseconds(operation.PlayTime + subtime), eventType);
                    case BCE_TYPE.VC_PAUSE:
                    case BCE_TYPE.VC_STOP:
                        return new Tuple<TimeSpan, BCE_TYPE>(TimeSpan.FromMilliseconds(operation.PlayTime), eventType);
                }
            }

            return new Tuple<TimeSpan, BCE_TYPE>(TimeSpan.FromMilliseconds(operation.PlayTime), (BCE_TYPE)operation.Event);
        }

        /// <summary>
        /// Jumps straight to the state after the last frame at rectime; the count check guards
        /// RestoreFinalOperation, which reads the last element.
        /// </summary>
        public void OperationAll(ScrollViewer scroll, MediaElement media, int rectime, bool isplaystate)
        {
            if (BcdCount == 0)
            {
                return;
            }

            RestoreFinalOperation(scroll, media, BcdList, rectime, isplaystate);
        }

        /// <summary>
        /// current here is a frame index, not a time, and must be non-negative. The frame's raw
        /// PlayTime is applied with no elapsed-time adjustment, and Play, Pause or Stop is always
        /// called for those events.
        /// </summary>
        public void OperationRange(ScrollViewer scroll, MediaElement media, int current)
        {
            if (LastIndex != current && current < BcdCount)
            {
                RestoreOperation(scroll, media, BcdList[current], true);
                LastIndex = current;
            }
        }

        /// <summary>
        /// Position comes from GetFilalPosition; the play state follows only the last frame's
        /// event, so a final seek keeps whatever the media was doing.
        /// </summary>
        private void RestoreFinalOperation(ScrollViewer scroll, MediaElement media, IList<BackControlDataFrame> bcdlist, int rectime, bool isplaystate)
        {
            BackControlDataFrame operation = bcdlist[bcdlist.Count - 1];
            if (scroll != null)
            {
                scroll.ScrollToHorizontalOffset(operation.Left);
                scroll.ScrollToVerticalOffset(operation.Top);
            }

            if (media == null)
            {
                return;
            }

            int position = GetFilalPosition(bcdlist, rectime);

            media.Position = TimeSpan.FromMilliseconds(position);
            if (isplaystate)
            {
                switch (operation.Event)
                {
                    case (int)BCE_TYPE.VC_PLAY:
                        media.Play();
                        break;
                    case (int)BCE_TYPE.VC_PAUSE:
                        media.Pause();
                        break;
                    case (int)BCE_TYPE.VC_STOP:
                        media.Stop();
                        break;
                    case (int)BCE_TYPE.VC_SEEK:
                        break;
                }
            }
        }

        /// <summary>
        /// Unlike the index-based overload, the stored PlayTime is used as is, LastPlayState is not
        /// updated and a seek sets only the position.
        /// </summary>
        private void RestoreOperation(ScrollViewer scroll, MediaElement media, BackControlDataFrame operation, bool isplaystate)
        {
            if (scroll != null)
            {
                scroll.ScrollToHorizontalOffset(operation.Left);
                scroll.ScrollToVerticalOffset(operation.Top);
            }

            if (media == null)
            {
                return;
            }

            switch (operation.Event)
            {
                case (int)BCE_TYPE.VC_PLAY:
                    media.Position = TimeSpan.FromMilliseconds(operation.PlayTime);
                    if (isplaystate)
                    {
                        media.Play();
                    }
                    break;
                case (int)BCE_TYPE.VC_PAUSE:
                    media.Position = TimeSpan.FromMilliseconds(operation.PlayTime);
                    if (isplaystate)
                    {
                        media.Pause();
                    }
                    break;
                case (int)BCE_TYPE.VC_STOP:
                    media.Position = TimeSpan.Zero;
                    if (isplaystate)
                    {
                        media.Stop();
                    }
                    break;
                case (int)BCE_TYPE.VC_SEEK:
                    media.Position = TimeSpan.FromMilliseconds(operation.PlayTime);
                    break;
            }
        }
    }
}
