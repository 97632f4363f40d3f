using System;

namespace GooglePlayGames.BasicApi.Quests
{
    /// <summary>
    /// A quest is an activity that the player can accept, which typically consists of some
    /// objective to achieve within a time limit and which results in a reward if completed.
    /// </summary>
    public interface IQuest
    {
        /// <summary>
        /// Gets the quest ID. This is a machine-readable, unique identifier (no whitespace).
        /// </summary>
        string Id { get; }

        /// <summary>
        /// Gets the quest's name. This is expressed in the current game locale. It is meant
        /// to be shown to the player.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the quest's description. This is expressed in the current game locale. It is
        /// meant to be shown to the player.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Gets the URL of the image to display in the quest banner. The dimensions of the
        /// image will be 512px x 288px. You can get the image by making an authenticated GET request
        /// the quest's bannerURL.
        /// </summary>
        string BannerUrl { get; }

        /// <summary>
        /// URL of the quest icon image. This icon should be displayed whenever the quest is shown,
        /// but only when the quest is associated with the current context (for example. the game
        /// that you are playing).
        /// <para> The dimensions of the image returned are 512px x 512px. Besides caching this
        /// resource by your game, you can also use the ImageManager  which will load
        /// the image from the cache if available. </para>
        /// </summary>
        string IconUrl { get; }

        /// <summary>
        /// Gets the time at which this quest became available.
        /// </summary>
        /// <value>The start time.</value>
        DateTime StartTime { get; }

        /// <summary>
        /// Gets the time when this quest expires and is no longer available for acceptance. If
        /// the player has already completed the quest condition prior to the expiration date,
        /// the game may still offer the quest reward until the given milestone expiration date
        /// has passed. However, players may not start this quest past the expiration date in
        /// the IQuest.
        /// </summary>
        /// <value>The expiration time.</value>
        DateTime ExpirationTime { get; }

        /// <summary>
        /// Gets the time at which this quest was accepted.
        /// </summary>
        /// <value>The time at which the quest was accepted, or null if the quest has not been accepted.</value>
        Nullable<DateTime> AcceptedTime { get; }

        /// <summary>
        /// Gets the milestone  currently in progress (or associated with this quest).
        /// If the quest State is <c>IQuest.UPCOMING</c>,
        /// the milestone returned would be null as it hasn't started. Once the quest is started,
        /// there would be a milestone and its Name is available here. The milestone's
        /// Name property can be used to display the goal a player is trying to achieve.
        /// </summary>
        [System.Obsolete("Quests are being removed in 2018.")]
        IQuestMilestone Milestone { get; }

        /// <summary>
        /// Gets the quest's current state. Games should check the state before displaying the list and
        /// filter out quests that are not visible. For example, upcoming quests shouldn't be shown
        /// but a the game may want to tell a player that they missed a quest and it has expired
        /// (FAILED or EXPIRED)
        /// <para> The state of the quest is one of the: STATE_UPCOMING, STATE_OPEN,
        /// STATE_ACCEPTED, STATE_COMPLETED, STATE_FAILED</para>
        /// </summary>
        QuestState State { get; }
    }

    /// <summary>
    /// A quest milestone represents the state of a particular goal.
    /// These milestones are updated when a quest is updated in the
    /// players list of quests (either when the player accepts a quest,
    /// completes it or misses the deadline).  The updates are signalled
    /// by your RegisterQuestUpdateListener.
    /// </summary>
    [System.Obsolete("Quests are being removed in 2018.")]
    public interface IQuestMilestone
    {
        /// <summary>
        /// Unique identifier of this milestone.
        /// </summary>
        string Id { get; }

        /// <summary>
        /// ID of the event that tracks the quest goal for this
        /// milestone. Use this event ID when incrementing quests.
        /// </summary>
        string EventId { get; }

        /// <summary>
        /// ID of the quest.  This ID matches the quest ID for the IQuest.
        /// </summary>
        string QuestId { get; }

        /// <summary>
        /// The current count associated with the EventId of this milestone.
        /// </summary>
        UInt64 CurrentCount { get; }

        /// <summary>
        /// The target that must be reached for this milestone to
        /// be considered complete.  This count is used to track how close
        /// the player is in their quest goal.
        /// </summary>
        UInt64 TargetCount { get; }

        /// <summary>
        /// Data that should be passed along to the server when the
        /// reward has been claimed.
        /// </summary>
        byte[] CompletionRewardData { get; }

        /// <summary>
        /// The current state associated with this milestone.
        /// </summary>
        /// <returns> the state of the milestone, which is one of
        /// the STATE_NOT_STARTED, STATE_NOT_COMPLETED,
        /// STATE_COMPLETED_NOT_CLAIMED or STATE_CLAIMED</returns>
        MilestoneState State { get; }
    }
}
