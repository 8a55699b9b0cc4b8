/// <summary>The kinds and numbers of the messages that SFMessageGenerator gives.</summary>
public static class Constants
{
    public enum Tasks
    {
        Fail = 0,
        Status = 1
    }

    public enum ErrorMessages
    {
        AnswerRightMsg = 0,
        TryAgainMsg = 3
    }
}
