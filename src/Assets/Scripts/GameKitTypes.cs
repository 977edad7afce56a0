/// <summary>
/// Enums mirroring GameKit options; GK_CollectionType gives GLOBAL the value 1 and FRIENDS the
/// value 0, so their declared order is not their numeric order.
/// </summary>
public enum GK_CollectionType {
	GLOBAL = 1,
	FRIENDS = 0
}

public enum GK_InviteRecipientResponse {
	Accepted = 0,
	Declined = 1,
	Failed = 2,
	Incompatible = 3,
	UnableToConnect = 4,
	NoAnswer = 5
}

public enum GK_MatchSendDataMode {
	RELIABLE = 0,
	UNRELIABLE = 1
}

public enum GK_MatchType {
	TurnBased = 0,
	RealTime = 1
}

public enum GK_PhotoSize {
	GKPhotoSizeSmall = 0,
	GKPhotoSizeNormal = 1
}
