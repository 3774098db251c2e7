// Stand-in for the Android status-bar helper: the state is kept, there is no device bar to change here.
public class AndroidStatusBar {
    public enum States { TranslucentOverContent }

    public static States statusBarState;
}
