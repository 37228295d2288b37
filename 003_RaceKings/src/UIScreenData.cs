// What a screen is opened with (its mode, a value it starts from); ToString says what, for the logs.
public abstract class UIScreenData
{
}
