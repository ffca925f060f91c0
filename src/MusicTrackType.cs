/// <summary>
/// The music tracks MusicManager plays.
/// </summary>
public enum MusicTrackType
{
	Main0,
	Main1,
	Main2,
	Button,
	ButtonPost,
	Wheel,
	WheelPost,
	SpaceBaseNoFriends,
	SpaceBaseNoFriendsInstrumental,
	SpaceBaseHaveFriends,
	SpaceBaseHaveFriendsInstrumental,
}
