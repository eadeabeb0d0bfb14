/*
 * Checks two small helpers: ReplyBase.GetReply, which turns a status code into a reply type, with
 * 418 giving UnknownReply; and Tools.ClearPublicActions, which sets a Hand's delegate properties
 * to null.
 */
using System;
using MiniBridge.Core.Clone;
using MiniBridge.Core.Model;
using MiniBridge.Core.Model.Online;
using Xunit;

namespace MiniBridge.Tests
{
    public class ReplyAndCloneTests
    {
        [Theory]
        [InlineData(404, typeof(NotFoundReply))]
        [InlineData(415, typeof(GameAbortedReply))]
        [InlineData(418, typeof(UnknownReply))]
        public void GetReplyMapsStatusCodesAndFallsBackToUnknown(int code, Type reply)
        {
            Assert.IsType(reply, ReplyBase.GetReply(code));
        }

        [Fact]
        public void ClearPublicActionsDropsDelegateProperties()
        {
            var hand = new Hand { CardsChanged = h => { }, TricksChanged = h => { } };
            Tools.ClearPublicActions(hand);
            Assert.Null(hand.CardsChanged);
            Assert.Null(hand.TricksChanged);
        }
    }
}
