public enum TeamResultError
{
    UnknownError,
    DuplicateName,
    InvalidCharacters,
    TooShort,
    TooLong,
    EmptyName,
    ProfaneName,
    MessageTooLong,
    TeamIsFull,
    AlreadyTeamMember,
    PasswordRequired,
    PasswordIncorrect,
    PriceIncorrect,
    InsufficientFunds
}
