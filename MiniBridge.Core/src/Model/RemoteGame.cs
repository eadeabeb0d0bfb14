/*
 * A game whose rounds come from an online service through GetRemoteRound. StartRoundInternal polls
 * on a background task once per second until a round arrives, the game is abandoned, or, for the
 * host, no round exists yet, in which case the host deals locally through the base implementation.
 * StartWaitForOnlineRound and EndWaitForOnlineRound bracket the wait, and replaying a round first
 * clears it on the server when hosted.
 */
using System;
using System.Linq;
using System.Xml.Serialization;

namespace MiniBridge.Core.Model
{
    [Serializable]
    public class RemoteGame : Game
    {
        private const int StartRoundPollingInterval = 1000;

        [XmlIgnore]
        public Func<Game, int, Round> GetRemoteRound { get; set; }

        public Guid OnlineId { get; set; }

        public Guid? OwnerToken { get; set; }

        [XmlIgnore]
        public bool Abandoned { get; set; }

        [XmlIgnore]
        public bool Deleted { get; set; }

        public int LocalPlayerIndex { get; set; }

        /// <summary>
        /// The game counts as hosted exactly when an owner token is present.
        /// </summary>
        public bool Hosted { get => OwnerToken != null; }

        [XmlIgnore]
        public Action<RemoteGame> StartWaitForOnlineRound { get; set; }

        [XmlIgnore]
        public Action<RemoteGame> EndWaitForOnlineRound { get; set; }

        /// <summary>
        /// Being async void, this returns to StartRound before the round exists; callers learn of
        /// it through OnNewRound, which for a fetched round is raised on the background thread.
        /// </summary>
        protected async override void StartRoundInternal()
        {
            var hostedRound = false;
            await System.Threading.Tasks.Task.Run(() =>
            {
                while (true)
                {
                    if (Abandoned)
                    {
                        break;
                    }

                    Round r = GetRemoteRound?.Invoke(this, this.Rounds.Count + 1);
                    // The host accepts any fetched round; a guest ignores a fetched round whose
                    // hands all have no cards and keeps polling.
                    if (r != null && (Hosted || !r.Hands.All(x => x.Cards.Count == 0)))
                    {
                        base.AfterRoundCreated(r);
                        break;
                    }

                    // A host finding no round breaks out so it can deal one locally below.
                    if (Hosted)
                    {
                        hostedRound = true;
                        break;
                    }

                    // Raised on each polling pass, so handlers must tolerate repeated calls.
                    StartWaitForOnlineRound?.Invoke(this);

                    // Blocks the pool thread for 1000 ms between requests; Abandoned is only
                    // checked again at the top of the next pass.
                    System.Threading.Tasks.Task.Delay(StartRoundPollingInterval).Wait();
                }
            });

            if (hostedRound)
            {
                // Runs after the await, so the host's local deal rotates StartingPlayerIndex and
                // adds the round as a local game would.
                base.StartRoundInternal();
            }
            else
            {
                // Not raised when the loop stopped because the game was abandoned.
                if (!Abandoned)
                {
                    EndWaitForOnlineRound?.Invoke(this);
                }
            }
        }

        protected override void InternalPlayRoundAgain()
        {
            // Runs after the last round was removed, so Rounds.Count + 1 is the number of the
            // round being replayed; with 5 rounds it clears round 5. Any result other than Ok
            // throws, and guests skip the call.
            if (Hosted && new OnlineClient().ClearNoScoreRound(OnlineId, Rounds.Count + 1, Players[0].Guid) != ClearNoScoreRoundResult.Ok)
            {
                throw new ApplicationException("ClearNoScoreRound status code is unknown");
            }
        }
    }
}
