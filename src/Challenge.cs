/*
 * Holds one challenge: a list of opponent characters indexed by match number, a bitmask of status
 * flags, a status record with seeds and match indices, one result per played match, and unlock
 * times. ParseFromJSON (after the one-argument constructor) or the three-argument constructor sets
 * it up. MakeCurrentBattle or ReplayBattle then builds a ChallengeBattle for a match,
 * StoreCurrentMatchResults files its results, and BattleCompleted moves next_match on and resets
 * the flags. ChallengeCompleted either loads the following challenge in place or resets. Victories
 * are always recounted from the stored results.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BC_Json;

public class Challenge {

	//
	// bit mask
	//
	
	private const int BITS_ACTIVE 			= 0x0001;
	private const int BITS_PROGRESS 		= 0x0002;
	private const int BITS_LOST 			= 0x0004;
	private const int BITS_SHOW_ACTION		= 0x0008;
	private const int BITS_WON 				= 0x0010;
	private const int BITS_NEW_CHALLENGE 	= 0x0020;	
	private const int BITS_HINT_SHOWN		= 0x0400;	
	private const int BITS_AVAILABLE		= 0x0800;		

	//
	// accessors
	//

	public long MatchSeed {
		get { return _status.matchSeed; }
		set { _status.matchSeed = value; }
	}
	public bool is_active {
		get { return ( _bits & BITS_ACTIVE ) != 0; }
		set { setBits( BITS_ACTIVE, value ); }
	}	
	public bool show_action {
		get { return ( _bits & BITS_SHOW_ACTION ) != 0; }
		set { setBits( BITS_SHOW_ACTION, value ); }
	}
	public bool is_lost {
		get { return ( _bits & BITS_LOST ) != 0; }
		set { setBits( BITS_LOST, value ); }
	}
	public bool is_won {
		get { return ( _bits & BITS_WON ) != 0; }
		set { setBits( BITS_WON, value ); }
	}
	public bool in_progress {
		get { return ( _bits & BITS_PROGRESS ) != 0; }
		set { setBits( BITS_PROGRESS, value ); }
	}
	public bool hint_shown {
		get { return ( _bits & BITS_HINT_SHOWN ) != 0; }
		set { setBits( BITS_HINT_SHOWN, value ); }
	}
	public bool is_new_challenge {
		get { return ( _bits & BITS_NEW_CHALLENGE ) != 0; }
		set { setBits( BITS_NEW_CHALLENGE, value ); }
	}
	public bool is_available {
		get { return ( _bits & BITS_AVAILABLE ) != 0; }
		set { setBits( BITS_AVAILABLE, value ); }
	}	
	
	//
	// Parse data
	//
	
	public void ParseFromJSON( System.Object data )
	{
		// The argument must be a JsonObject; bits, status, results, unlock times and fights come
		// from its top level, while the descriptor and id come from its "data" object.
		JsonObject json = data as JsonObject;

		// Descriptor, status, generator and fight list are all replaced, so parsing again discards
		// every earlier match state.
		_descriptor 	= new ChallengeDescription();
		_status 		= new ChallengeStatus();
		_generator 		= new RandomGenerator();
		_fights 		= new List<Character>(3);

		JsonObject data_ = json.GetObject( "data" );
		
		_descriptor.ParseFromJSON( data_ );
		
		_challengeId 	= data_.ParseString( "challenge_id" );
		_bits 			= json.ParseInt( "bits" );
		
		_status.ParseFromJSON( json.GetObject( "status" ) );
		
		// Matches results

		_matchResults = json.ParseListFromJSON<ChallengeMatchResults>( "results" );
	
		// A challenge saved mid-match resumes at next_match with the hint marked as seen;
		// otherwise the current match restarts at 0.
		if ( in_progress )
		{
			_status.current_match 	= _status.next_match;
			hint_shown 				= true;
		}
		else
		{
			_status.current_match = 0;
		}
		
		_currentBattle 	= null;
		_character 		= CurrentCharacter;
		
		// The generator is seeded from the challenge seed plus the current match index, so the
		// same challenge and match reproduce the same sequence.
		_generator.SetSeed( _status.challengeSeed, _status.current_match );
		
		_unlockDate 	= json.ParseTime( "unlock_date" );
		_unlockStart 	= json.ParseTime( "unlock_start" );
		
		// Fights are loaded before the victory recount; SetRawFights also resizes the rematch
		// flags to the new fight count.
		SetRawFights( json.GetList( "fights" ) );

		// Make sure that the number of victories is ok at start

		SyncNumVictories();
	}
	
	private void SetRawFights( IList<object> fights ) 
	{
		_fights.Clear();

		// Each list entry must be a JSON string holding one opponent; the foreach cast fails on
		// any other type, and list order becomes the match index.
		foreach ( string fight in fights ) 
		{
			JsonObject rawFight 	= fight.ObjectFromJson();
			Character fightChar 	= CharacterManager.ParseCharacter( rawFight, false, false );
			_fights.Add( fightChar );
		}

		UpdateRematches();
	}
	
	/// <summary>
	/// Replaces the opponent at one match index and clears its rematch flag; match must be a valid
	/// index into both the fight list and the rematch array.
	/// </summary>
	public void UpdateMatch( int match, string data ) 
	{
		JsonObject rawFight		= data.ObjectFromJson();
		Character fightChar 	= CharacterManager.ParseCharacter( rawFight, false, false );					
		
		_fights[ match ] = fightChar;
		_status.rematch[ match ] = false;
	}
		
	//
	// manage battles
	//
	
	public void ReplayBattle( int fight_id, bool tutorialMode ) 
	{
		// Replaying needs stored results for fight_id, because GetMatchResults indexes the list
		// directly; next_match is left unchanged, so only current_match moves.
		ChallengeMatchResults results 	= GetMatchResults( fight_id );

		_currentBattle 					= new ChallengeBattle();
		_status.current_match 			= fight_id;
		
		_currentBattle.Initialize( this, _character, _fights[ fight_id ], 0, tutorialMode );
		_currentBattle.SetBattleResults( results );
		
		in_progress 					= true;
		show_action 					= false;
		
		SyncNumVictories();
	}
	
	public void MakeCurrentBattle( int playerIndex, bool tutorialMode, bool betting )
	{
		ChallengeBattle battle = new ChallengeBattle();

		if ( betting ) 
		{
			// The betting setup takes no player index, so playerIndex only matters for a normal
			// battle.
			battle.InitBetting( this, _character, _fights[ _status.next_match ], tutorialMode );
		} 
		else 
		{
			battle.Initialize( this, _character, _fights[ _status.next_match ], playerIndex, tutorialMode );
		}

		_status.current_match = _status.next_match;
		
		// The expected state is one stored result per earlier match, e.g. starting match 2 with 2
		// results; other counts are only logged, and battle setup goes ahead.
		if ( _matchResults == null ) 
		{
			_matchResults = new List<ChallengeMatchResults>();
		}
		else if ( _matchResults.Count < _status.current_match ) 
		{
			DbgUtil.Error( "Missing results" );
		}
		else if ( _matchResults.Count > _status.current_match ) 
		{
			DbgUtil.Error( "Too many results!" );
		}
		
		_currentBattle 	= battle;
		in_progress 	= true;
	}
	
	/// <summary>
	/// Overwriting _bits with only the active bit clears progress, action, hint, new and available
	/// flags before the lost and won outcome is applied.
	/// </summary>
	public void BattleCompleted( MatchCompletedResult status )
	{
		CurrentCharacter.fightItems.Clear();
		
		_currentBattle 		= null;
		_status.next_match 	= status.next_match;
		_bits 				= BITS_ACTIVE;		

		is_lost 			= status.challenge_lost;
		is_won 				= status.challenge_won;
	}
	
	public void GenerateRandomItems() 
	{
		// The flag is set only by the one-argument constructor, so a challenge built from a match
		// seed never generates items, and each challenge generates at most once.
		if ( _generateItems ) 
		{
			for ( int i = 0; i < _fights.Count; i++ ) 
			{
				ChooseRandomItems ( i );
			}
			
			// don't need to generate again, already determined
			_generateItems = false;
		}
	}
	
	public void ChallengeStarted( JsonObject status ) 
	{
		// Starting keeps only the active flag, drops all earlier results and sets both unlock
		// times to MinValue, which IsLocked treats as unlocked.
		_bits = BITS_ACTIVE;
		_status.ParseFromJSON( status );
		_currentBattle = null;
		_matchResults.Clear();
		
		_unlockDate		= DateTime.MinValue;
		_unlockStart	= DateTime.MinValue;
	}
	
	public void ChallengeCompleted ( ChallengeCompletedStatus status ) 
	{
		// With a follow-up challenge, its JSON replaces id, flags, descriptor, status, unlock
		// times and fights in place; without one, the challenge becomes inactive and marked new,
		// and only the unlock date is cleared.
		if ( null != status.next_challenge )
		{
			JsonObject rawChallenge			= status.next_challenge;
			_bits 							= rawChallenge.ParseInt( "bits" );
			_descriptor.ParseFromJSON( rawChallenge.GetObject( "data" ) );
			_challengeId					= rawChallenge.GetObject( "data" ).ParseString( "challenge_id" );
			
			_status.ParseFromJSON( rawChallenge.GetObject( "status" ) );
			
			_unlockDate = rawChallenge.ParseTime( "unlock_date" );
			_unlockStart = rawChallenge.ParseTime( "unlock_start" );
			_matchResults.Clear();
			
			SetRawFights( rawChallenge.GetList( "fights" ) );			
		}
		else 
		{
			_currentBattle = null;
			_matchResults.Clear();
			_status.Reset();
			_bits &= ~BITS_ACTIVE;	
			_bits |= BITS_NEW_CHALLENGE;
			
			_unlockDate		= DateTime.MinValue;
			
			// After the status reset, the rematch array is rebuilt only if it is missing or its
			// length differs from the fight count.
			UpdateRematches();
		}
	}
	
	public bool IsRematch( int index ) 
	{
		// A missing, empty or too short rematch array means no rematch; a negative index is not
		// guarded.
		if ( null == _status.rematch || 0 == _status.rematch.Length || index >= _status.rematch.Length ) 
		{
			return false;
		}
		
		return _status.rematch[ index ];
	}
	
	public bool HasRematches() 
	{
		if ( null != _status.rematch && _status.rematch.Length > 0 ) 
		{
			bool hasRematches = false;
			for ( int i = 0; i < _status.rematch.Length; i++ ) 
			{
				hasRematches |= _status.rematch[ i ];
			}
			
			return hasRematches;		
		}
		else 
		{
			return false;
		}
	}
	
	private void UpdateRematches ()
	{
		// Existing flags are kept whenever the array already has one entry per fight.
		if ( null == _status.rematch || _status.rematch.Length != _fights.Count ) 
		{
			_status.rematch = new bool[ _fights.Count ];
			
			for ( int i = 0; i < _fights.Count; i++ ) 
			{
				_status.rematch[ i ] = false;
			}
		}
	}
		
	/**************************************************/
	
	public ChallengeBattle CurrentBattle 
	{
		get {
			return _currentBattle;
		}
	}
	
	public string ChallengeId 
	{
		get {
			return _challengeId;
		}
	}
	
	public ChallengeDescription Description 
	{
		get {
			return _descriptor;
		}
	}
	
	public string CategoryId {
		get {
			return _descriptor.category;
		}
	}
	
	public Character CurrentCharacter {
		get {
			return _character;
		}
	}
	
	public Character CurrentOpponent {
		get {
			// Indexes the fight list directly, so current_match must be a valid fight index.
			return _fights[ _status.current_match ];
		}
	}
	
	public Character NextOpponent 
	{
		get {
			// After the final match next_match equals the match count (see WasLastMatch), so this
			// is out of range then.
			return _fights[ _status.next_match ];
		}
	}

	public Character GetMatch( int matchIndex ) 
	{
		return _fights[ matchIndex ];
	}
		
	public int NumMatches 
	{
		get {
			// Before a descriptor exists (one-argument constructor before parsing, or the seed
			// constructor) the count is 0.
			if ( null != _descriptor ) {
				return _descriptor.num_matches;
			}
			else {
				return 0;
			}
		}
	}
	
	public bool MultiMatch 
	{
		get {
			if ( null != _descriptor ) {
				return _descriptor.num_matches > 1;
			}
			else {
				return false;
			}
		}	
	}
	
	public int CurrentMatch 
	{
		get {
			return _status.current_match;
		}
	}
	
	public int NextMatch 
	{
		get {
			return _status.next_match;
		}
	}

	public bool CanChangeMatch {
		get {
			return !in_progress;
		}
	}

	public bool IsLastMatch(){
		// Uses the descriptor directly, so it needs one; e.g. with 3 matches, index 2 is the last.
		return (_status.current_match == (_descriptor.num_matches - 1));
	}
	
	public bool HasFights 
	{
		get {
			return _fights.Count > 0;
		}
	}

	public DateTime UnlockDate {
		get {
			return _unlockDate;
		}
	}
	
	public DateTime UnlockStart {
		get {
			return _unlockStart;
		}
	}
	
	public bool IsLocked( DateTime now ) 
	{
		// MinValue marks "no lock" because it is never later than now.
		return _unlockDate > now;
	}
	
	public void Unlock() 
	{
		_unlockDate		= DateTime.MinValue;
		_unlockStart	= DateTime.MinValue;
	}
	
	public void ReduceLockTime( int delta ) 
	{
		// Unset times are skipped so MinValue is never shifted; e.g. delta 60 moves each set time
		// one minute earlier.
		if ( _unlockDate != DateTime.MinValue ) 
		{
			_unlockDate 	= _unlockDate.AddSeconds( -delta );
		}	
		
		if ( _unlockStart != DateTime.MinValue )
		{
			_unlockStart 	= _unlockStart.AddSeconds( -delta );			
		}
	}
			
	public bool NeedShowResults {
		get {
			// True between storing the current match's result and BattleCompleted clearing the
			// progress flag.
			return in_progress && HasCurrentBattleResults();
		}
	}
	
	public bool WasLastMatch() {
		// A loss ends the series early; otherwise it ends when next_match reaches the count, e.g.
		// 3 for three matches.
		return is_lost || ( _status.next_match == _descriptor.num_matches ); 
	}
	
	public int NumVictories {
		get {
			return _status.numVictories;
		}
	}

	public ChallengeMatchResults CurrentResults 
	{
		get 
		{
			return _matchResults[ _status.current_match ];
		}
	}
	
	public ChallengeMatchResults GetMatchResults( int matchIndex )
	{
		return _matchResults[ matchIndex ];		
	}
	
	public int NumResults 
	{
		get 
		{
			return _matchResults.Count;
		}
	}
	
	public bool HasResultsForFight( int fightIndex ) 
	{
		return _matchResults.Count > fightIndex;
	}
	
	public bool HasCurrentBattleResults() 
	{
		return _matchResults.Count > _status.current_match;
	}

	public void StoreCurrentMatchResults() 
	{
		ChallengeMatchResults results = _currentBattle.results;
		
		// Normal case: Count equals current_match and the result is appended, e.g. match 1 with 1
		// stored result gives 2. A lower Count appends at index Count with a log; a higher one, as
		// in a replay, replaces the entry at current_match.
		if ( _matchResults.Count < NumMatches || _matchResults.Count <= _status.current_match ) {
			if ( _matchResults.Count == _status.current_match ) {
				_matchResults.Add( results );
			}
			else if ( _matchResults.Count < _status.current_match ) {
				DbgUtil.Error( "Current Results:{0}. Add More", _matchResults.Count );
				_matchResults.Add( results );
			}
			else {
				DbgUtil.Error( "Current Results:{0}. Substitute", _matchResults.Count );
				_matchResults[ _status.current_match ] = results;
			}
		}
		else
		{
			DbgUtil.Error( "Adding more results than matches" );
			_matchResults[ _status.current_match ] = results;
		}


		// Recounted after every change, so a replaced result cannot be counted twice.
		SyncNumVictories();
	}
	
	//
	//
	//

	public ChallengePrize Reward {
		get {
			// The first prize of the descriptor's list is treated as the challenge reward.
			return _descriptor.realPrizes[0];
		}
	}
	
	public int EnergyCost {
		get {
			return _descriptor.realEnergy;
		}
	}
	
	public VirtualCurrency.Credits QuickCost 
	{
		get {
			return _descriptor.realQuick;
		}
	}

	public VirtualCurrency.Credits QuickChangeCost 
	{
		get {
			return _descriptor.realQuickChangeMatch;
		}
	}
	
	public VirtualCurrency.Credits Cost 
	{
		get {
			return _descriptor.realCost;
		}
	}
	
	//
	//
	//

	void SyncNumVictories()
	{
		// Counts from scratch every call; e.g. results Player, other, Player give 2.
		_status.numVictories = 0;
		
		for ( int i = 0; i < _matchResults.Count; i++ ) 
		{
			if ( MatchWinner.Player == _matchResults[i].winner ) 
			{
				_status.numVictories++;
			}
		}
	}
	
	void ChooseRandomItems( int matchIndex ) 
	{
		// Reseeding per match index gives each opponent the same items every time for the same
		// challenge seed.
		_generator.SetSeed( _status.challengeSeed, matchIndex );
		Character fightChar = _fights[matchIndex];
		int fightCharLevel = fightChar.level;
		int numOfItemSlots = fightChar.FightItemSlots;
		List<ShopItem> items = Singleton<GameDatabase>.Instance.ShopDB.GetCollectables( fightChar.Weight );
		if ( null == items || items.Count == 0 ) 
		{
			return;
		}
		List<ShopItem> itemsLimit = new List<ShopItem>( 30 );
		HashSet<string> alreadySelectedCategory = new HashSet<string>();
		float utilityValueSum = 0;
		// Only items the opponent's level allows enter the pool, and their utility values form the
		// weight total.
		foreach ( ShopItem item  in items )
		{
			if (item.limit_level <= fightCharLevel)
			{
				itemsLimit.Add( item );
				utilityValueSum += item.utilityValue;
			}
		}
		float[] slotProbabilities = Singleton<GameDatabase>.Instance.Configuration.slotProbabilities;
		// slotProbabilities needs an entry for each slot tried; filling stops at the first draw
		// above its slot's threshold, when the pool empties or when no weight is left.
		for ( int i = 0; i < numOfItemSlots && utilityValueSum > 0 && itemsLimit.Count > 0; i ++ ) 
		{
			float probToHaveProb = _generator.Random();
			if ( probToHaveProb > slotProbabilities[ i ] )
			{
				break;
			}
			ShopItem itemSelected = null;
			itemSelected = SampleShopItems(itemsLimit, _generator.Random(), utilityValueSum);

			if ( alreadySelectedCategory.Contains( itemSelected.category ) ) 
			{
			} 
			else {
				fightChar.EquipFightItem ( itemSelected.id );
				
				// after we add this item we don't want a item from the same category, so we will remove the ones from the same category
				for ( int j = itemsLimit.Count - 1; j >= 0; j -- ) 
				{
					if ( itemsLimit[ j ].category == itemSelected.category ) 
					{
						utilityValueSum -= itemsLimit[ j ].utilityValue;
						itemsLimit.RemoveAt( j );
					}
				}
			}
			
		}
	}

	/// <summary>
	/// Weighted pick by running sum: e.g. utilities 2, 3, 5 (sum 10) and prob 0.4 give chance 4;
	/// the sum reaches 2, then 5 ≥ 4, so the second item is returned. The last item is returned if
	/// rounding leaves chance unreached, and the list must not be empty.
	/// </summary>
	ShopItem SampleShopItems (List<ShopItem> items, float prob, float probSum)
	{
		int i = 0;
		float chance = prob * probSum;
		float probCal = items[0].utilityValue;
		while (probCal < chance && i < items.Count - 1)
		{
			i++;
			probCal += items[i].utilityValue;
		}
		return items[i];

	}

	// locals
	
	private ChallengeDescription 		_descriptor;
	/// <summary>
	/// Opponents ordered by match index; _matchResults uses the same index.
	/// </summary>
	private List<Character> 			_fights;
	private ChallengeBattle 			_currentBattle;
	private Character 					_character;
	private ChallengeStatus				_status;
	private RandomGenerator				_generator;
	/// <summary>
	/// One-shot guard for GenerateRandomItems.
	/// </summary>
	private bool						_generateItems;
	
	private int 						_bits;
	private string 						_challengeId;

	/// <summary>
	/// DateTime.MinValue means no unlock time is set.
	/// </summary>
	private DateTime					_unlockDate;
	private DateTime					_unlockStart;

	private List<ChallengeMatchResults> _matchResults;	

	//
	// constructor
	//
	
	public Challenge( Character character ) {
		_fights = null;
		_challengeId = null;
		_bits = 0x00;
		_generator = null;
		
		_character = character;
		_descriptor = null;
		
		_generateItems = true;
		
		_unlockDate		= DateTime.MinValue;
	}
	
	/// <summary>
	/// Builds a single-match challenge against one adversary at index 0, already active, in
	/// progress and showing action, with challenge and match seed equal; descriptor and results
	/// stay null, and MakeCurrentBattle creates the results list.
	/// </summary>
	public Challenge( long matchSeed, Character player, Character adversary ) {
		// description is enough seed to generate the match deterministically
		_fights 		= 	new List<Character>( 1 );
		_status 		=	new ChallengeStatus();
		
		_generator 		= 	new RandomGenerator();
		
		_descriptor 	= 	null;
		_challengeId 	= 	null;
		
		_unlockDate		= DateTime.MinValue;

		_bits			=	BITS_ACTIVE | BITS_PROGRESS | BITS_SHOW_ACTION;
		
		_fights.Add( adversary );
		
		_currentBattle 	= 	null;
		_character		=	player;
		
		_status.challengeSeed 		= 	matchSeed;
		_status.matchSeed 			= 	matchSeed;		
		
		_generator.SetSeed( _status.challengeSeed, 0 );
	}
	
	//
	// bit operations
	//
	
	private void setBits( int bitmask, bool value ) {
		// Sets or clears only the bits in bitmask, leaving the rest unchanged.
		if ( value ) {
			_bits |= bitmask;
		}
		else {
			_bits &= ~bitmask;
		}
	}
}
