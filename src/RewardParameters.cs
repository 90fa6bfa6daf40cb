/*
 * Holds one scene-wide set of gameplay results behind a static Instance that is set in Awake;
 * other code reads and writes time, mistakes, dance moves, type and difficulty through plain
 * properties.
 */
using UnityEngine;
using DALTETEC.Core;

public class RewardParameters : MonoBehaviour {
	
	protected static RewardParameters instance = null;
	public static RewardParameters Instance { get { return instance; } }
	
	private void Awake()
	{
		// Expects no earlier instance; Instance stays null until Awake runs, so callers must not
		// read it sooner.
		Asserts.Assert(null == instance);
		instance = this;
	}
		
	protected float gameplayTime = 0;
	protected int mistakes = 0;
	protected int danceMoves = 0;
	protected int gameplayType = 0;
	protected int difficulty = 0;
	
	public float GameplayTime
	{
		get {return this.gameplayTime;}
		set { gameplayTime = value;}
	}
	
	public int Mistakes
	{
		get {return this.mistakes;}
		set { mistakes = value;}
	}
	
	public int DanceMoves
	{
		get {return this.danceMoves;}
		set { danceMoves = value;}
	}
	
	public int GameplayType
	{
		get {return this.gameplayType;}
		set { gameplayType = value;}
	}
	
	public int Difficulty
	{
		get {return this.difficulty;}
		set { difficulty = value;}
	}
}
