/*
 * Status codes are mapped to reply objects: the static constructor creates one instance of each
 * reply subclass, and GetReply returns the shared instance for a code, falling back to
 * UnknownReply with code 0 for anything unregistered. Each subclass only fixes its StatusCode, so
 * callers can branch on the reply type or on the code.
 */
using System.Collections.Generic;

namespace MiniBridge.Core.Model.Online
{
    public abstract class ReplyBase
    {
        public ReplyBase(int status)
        {
            this.StatusCode = status;
        }

        public int StatusCode { get; }

        /// <summary>
        /// Filled once by the static constructor and only read afterwards, so every lookup for a
        /// code yields the same instance.
        /// </summary>
        static Dictionary<int, ReplyBase> _repliesDict;

        /// <summary>
        /// Codes 415 and 416 stand for an aborted and a finished game here, alongside 200, 403 and
        /// 404.
        /// </summary>
        public const int AbortedGameStatusCode = 415;
        public const int FinishedGameStatusCode = 416;
        static ReplyBase()
        {
            _repliesDict = new Dictionary<int, ReplyBase>();
            _repliesDict.Add(0, new UnknownReply());
            _repliesDict.Add(200, new OkReply());
            _repliesDict.Add(403, new ForbiddenReply());
            _repliesDict.Add(404, new NotFoundReply());
            _repliesDict.Add(AbortedGameStatusCode, new GameAbortedReply());
            _repliesDict.Add(FinishedGameStatusCode, new GameFinishedReply());
        }

        /// <summary>
        /// GetReply(404) returns the NotFoundReply instance, while GetReply(500) returns the
        /// UnknownReply with StatusCode 0.
        /// </summary>
        public static ReplyBase GetReply(int statusCode)
        {
            ReplyBase o;

            if (_repliesDict.TryGetValue(statusCode, out o))
            {
                return o;
            }

            return _repliesDict[0];
        }
    }

    public class UnknownReply : ReplyBase
    {
        public UnknownReply() : base(0)
        {
        }
    }
    public class OkReply : ReplyBase
    {
        public OkReply() : base(200)
        {
        }
    }
    public class NotFoundReply : ReplyBase
    {
        public NotFoundReply() : base(404)
        {
        }
    }
    public class ForbiddenReply : ReplyBase
    {
        public ForbiddenReply() : base(403)
        {
        }
    }
    public class GameAbortedReply : ReplyBase
    {
        public GameAbortedReply() : base(ReplyBase.AbortedGameStatusCode)
        {
        }
    }
    public class GameFinishedReply : ReplyBase
    {
        public GameFinishedReply() : base(ReplyBase.FinishedGameStatusCode)
        {
        }
    }
}
