using Game.Shared;

/// <summary>
/// Base of a database whose entries get their IDs generated (AllOffers is the one for offers).
/// </summary>
public class DatabaseIDGenerator<T> where T : DatabaseIDHolder
{
}
