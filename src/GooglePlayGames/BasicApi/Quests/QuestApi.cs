using System;

namespace GooglePlayGames.BasicApi.Quests
{
    /// <summary>
    /// Flags used in fetching and filtering quests
    /// </summary>
    [Flags]
    public enum QuestFetchFlags
    {
        /// <summary>
        /// Each value is a separate bit so fetch filters can be combined with bitwise OR, for
        /// example Open | Accepted gives 6.
        /// </summary>
        Upcoming = 1,
        Open = 2,
        Accepted = 4,
        Completed = 8,
        CompletedNotClaimed = 0x10,
        Expired = 0x20,
        EndingSoon = 0x40,
        Failed = 0x80,
        /// <summary>
        /// ~0 is -1 with every bit set, so it matches any combination of the flags above, including
        /// bits no member names.
        /// </summary>
        All = ~0
    }

    /// <summary>
    /// Where the milestone is in its completion cycle.
    /// </summary>
    [System.Obsolete("Quests are being removed in 2018.")]
    public enum MilestoneState
    {
        NotStarted = 1,
        NotCompleted = 2,
        CompletedNotClaimed = 3,
        Claimed = 4
    }

    /// <summary>
    /// Status when a user accepts a quest.
    /// </summary>
    public enum QuestAcceptStatus
    {
       Success = 0,
       BadInput = 1,
       InternalError = 2,
       NotAuthorized = 3,
       Timeout = 4,
       QuestNoLongerAvailable = 5,
       QuestNotStarted = 6
    }

    /// <summary>
    /// Status once a user attempts to claim a quest milestone.
    /// </summary>
    public enum QuestClaimMilestoneStatus
    {
       Success = 0,
       BadInput = 1,
       InternalError = 2,
       NotAuthorized = 3,
       Timeout = 4,
       MilestoneAlreadyClaimed = 5,
       MilestoneClaimFailed = 6
    }

    /// <summary>
    /// Api be able to view Quests
    /// </summary>
    public enum QuestState
    {
        /// <summary>
        /// These values are sequential and not bit flags, so they do not line up with
        /// QuestFetchFlags; Accepted is 3 here but 4 as a fetch flag.
        /// </summary>
        Upcoming = 1,
        Open = 2,
        Accepted = 3,
        Completed = 4,
        Expired = 5,
        Failed = 6,
    }

    /// <summary>
    /// The result of a UI interaction related to quests.
    /// </summary>
    public enum QuestUiResult
    {
        UserRequestsQuestAcceptance = 0,
        UserRequestsMilestoneClaiming = 1,
        BadInput = 2,
        InternalError = 3,
        UserCanceled = 4,
        NotAuthorized = 5,
        VersionUpdateRequired = 6,
        Timeout = 7,
        UiBusy = 8
    }
}
