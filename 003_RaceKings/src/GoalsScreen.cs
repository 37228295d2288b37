// The goals screen (ScreenType.GoalsScreen; the navbar's store button is available on it).
public class GoalsScreen : UIScreen
{
}
