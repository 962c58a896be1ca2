/*
 * Sets up a minimal scene with the states ENTRY and GOTONEXT and no incidents; initialize only
 * registers them with a fresh random source.
 */
namespace logic
{
public class Intro : Platform
{
	#region STATIC
	#endregion

	#region CONSTANTS
	public class State { public static readonly int
		ANY										= 0
	,	ENTRY									= 1						// entry point.
	, 	GOTONEXT								= 2

	,	COUNT									= 3;					};

	public class Incident { public static readonly int
		COUNT									= 0;					};
	#endregion

	#region MEMBER VARIABLES
	#endregion

	#region METHODS
	public Intro()
	{
	}

	public void initialize()
	{
		initializeMinimal( new System.Random(), typeof(State), State.COUNT, typeof(Incident), Incident.COUNT );
	}
	#endregion

	#region PROPERTIES
	#endregion
}
}
