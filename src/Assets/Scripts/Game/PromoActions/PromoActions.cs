/*
 * Runs a chain of timed store promotions, at most one at a time, with their state kept in
 * GameData. Start restores the active promotion, its start time and each promotion's finished
 * flag, then polls every 0.9 seconds. With nothing active it starts the first unfinished promotion
 * whose StartChecker passes, and it ends the active one once its Duration in hours has passed.
 * OnBuyItem ends it early when the bought item satisfies its FinishChecker, and starts and
 * finishes are reported through the static delegates and to AppMetr.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class PromoActions : MonoBehaviour
{

	public static PromoActions Instance;


	public static Action<PromoAction> OnPromoActionStarted;
	public static Action<PromoAction> OnPromoActionFinished;

	private PromoAction _CurPromoAction;
	private DateTime _PromoActionStartTime;


	private DateTime _GameInstallTime;

	/// <summary>
	/// Order matters because index+1 is what gets saved. Each later promotion's StartChecker
	/// requires the previous one finished plus 1 or 5 whole days since install. The first entry
	/// leaves Type at its default, Clover.
	/// </summary>
	private PromoAction[] _PromoActions = new PromoAction[]
	{
		new PromoAction(){ Description = "You can buy Clover Badges Pack\nLIMITED TIME", StoreScroll = "Clover Badges Pack", Duration = 8, StartChecker = () => GameData.CheckEvent("DropClover"), FinishChecker = (item) => item.Name == "Clover Badges Pack" },
		new PromoAction(){ Type = PromoActionType.FirstPayment1, Description = "20% more FREE Badges and Gold!\nLIMITED TIME", StoreScroll = "Badges", PayBonus = 20, Duration = 24, StartChecker = () => (DateTime.Now-Instance._GameInstallTime).Days >= 1 && Instance._PromoActions[0].Finished, FinishChecker = (item) => item.Type == "MoneyPack" },
		new PromoAction(){ Type = PromoActionType.FirstPayment2, Description = "40% more FREE Badges and Gold!\nLIMITED TIME", StoreScroll = "Badges", PayBonus = 40, Duration = 24, StartChecker = () => (DateTime.Now-Instance._GameInstallTime).Days >= 5 && Instance._PromoActions[1].Finished, FinishChecker = (item) => item.Type == "MoneyPack" }
	};


	/// <summary>
	/// Bonus percentage of the active promotion, or 0 when none is active.
	/// </summary>
	public int PayBonus
	{
		get
		{
            if (_CurPromoAction != null)
                return _CurPromoAction.PayBonus;
            else return 0;
		}
	}

	public PromoAction CurPromoAction
	{
		get { return _CurPromoAction; }
	}

	public DateTime ExpiredTime
	{
		get
		{
            if (_CurPromoAction != null)
            {
                return _PromoActionStartTime.AddHours(_CurPromoAction.Duration);
            }
            return DateTime.Now;
		}
	}

	/// <summary>
	/// Formats the remaining time as H:MM:SS using the Hours component. For example, 5 h 3 min 9 s
	/// gives "5:03:09".
	/// </summary>
	public string ExpiredTimeText
	{
		get 
        { 
            var span = ExpiredTime - DateTime.Now;
            return span.Hours + ":" + span.Minutes.ToString("D2") + ":" + span.Seconds.ToString("D2");
        }
	}


	void Awake() 
	{
		Instance = this;
	}


	IEnumerator Start()
	{
		// The StartCheckers read _GameInstallTime through Instance, so it must be set before the
		// polling loop below.
		_GameInstallTime = GameData.InstallTime;

		int actionIndex = GameData.PromoActionIndex;
		// A saved index of 0 means no active promotion. Otherwise it is one more than the array
		// index, so 2 restores _PromoActions[1].
		_CurPromoAction = actionIndex > 0 ? _PromoActions[actionIndex-1] : null;

		string startTime = GameData.PromoActionStartTime;
		_PromoActionStartTime = startTime.Length > 0 ? Utils.StringToDateTime( startTime ) : DateTime.Now;

		foreach( var it in _PromoActions )
		{
			it.Finished = GameData.CheckEvent( it.Type.ToString()+"Finished" );
		}

		// backward compatibility
		_PromoActions[1].Finished = _PromoActions[1].Finished || GameData.CheckEvent( "FirstPayment70Finished" );
		_PromoActions[2].Finished = _PromoActions[2].Finished || GameData.CheckEvent( "FirstPayment100Finished" );

		// A restored promotion is announced again so listeners can show it, and its timer
		// continues from the saved start time.
		if( _CurPromoAction != null )
		{
			OnPromoActionStarted( _CurPromoAction );
		}

		while( true )
		{
			if( _CurPromoAction == null )
			{
				for( int i=0; i < _PromoActions.Length; ++i )
				{
					if( TryStartAction( i ) )
					{
						break;
					}
				}
			}

			// Expiry is checked on every pass, so a restored promotion already past its Duration
			// is finished on the first pass.
			if( _CurPromoAction != null && DateTime.Now > _PromoActionStartTime.AddHours( _CurPromoAction.Duration ) )
			{
				FinishCurAction( "Expired" );
			}

			yield return new WaitForSeconds(0.9f);
		}
	}


	private bool TryStartAction( int index )
	{
		PromoAction action = _PromoActions[index];

		if( action.Finished )
		{
			return false;
		}

		if( !action.StartChecker() )
		{
			return false;
		}

		_CurPromoAction = action;
		_PromoActionStartTime = DateTime.Now;
		GameData.PromoActionIndex = index + 1;
		GameData.PromoActionStartTime = Utils.DateTimeToString( _PromoActionStartTime );

		AppMetr.TrackEvent( "promo_started", new Dictionary<string, object>{ { "promo_name", _CurPromoAction.Type.ToString() } } );
		OnPromoActionStarted( _CurPromoAction );

		return true;
	}


	/// <summary>
	/// Clears the saved state and marks the promotion finished in memory and as a GameData event
	/// named after its type plus "Finished". Start reads that event back in the next session.
	/// </summary>
	private void FinishCurAction( string reason )
	{
		GameData.PromoActionIndex = 0;
		GameData.PromoActionStartTime = string.Empty;

		_CurPromoAction.Finished = true;
		GameData.ProcessEvent( _CurPromoAction.Type.ToString()+"Finished" );

		// backward compatibility
		if( _CurPromoAction.Type == PromoActionType.Clover && reason != "Expired" )
		{
			// Buying during the Clover promotion also closes both payment promotions, and buying
			// during FirstPayment1 closes FirstPayment2. Expiry closes only the current one.
			GameData.ProcessEvent( _PromoActions[1].Type.ToString()+"Finished" );
			GameData.ProcessEvent( _PromoActions[2].Type.ToString()+"Finished" );

			_PromoActions[1].Finished = true;
			_PromoActions[2].Finished = true;
		}

		if( _CurPromoAction.Type == PromoActionType.FirstPayment1 && reason != "Expired" )
		{
			GameData.ProcessEvent( _PromoActions[2].Type.ToString()+"Finished" );

			_PromoActions[2].Finished = true;
		}

		AppMetr.TrackEvent( "promo_finished", new Dictionary<string, object>{ { "promo_name", _CurPromoAction.Type.ToString() }, { "reason", reason } } );
        var action = _CurPromoAction;
		// _CurPromoAction is cleared before the delegate runs, so handlers already see no active
		// promotion and a PayBonus of 0.
		_CurPromoAction = null;
        OnPromoActionFinished(action);
	}


	/// <summary>
	/// Only the active promotion can be finished this way, with the item name recorded as the
	/// reason.
	/// </summary>
	public void OnBuyItem( Item item )
	{
        if (_CurPromoAction != null && _CurPromoAction.FinishChecker(item))
		{
			FinishCurAction( "Buy item "+item.Name );
		}
	}


	/// <summary>
	/// Settings for one promotion. Duration is in hours, PayBonus is a percentage, and Finished is
	/// kept in step with GameData events.
	/// </summary>
	public class PromoAction
	{
        public PromoActionType Type;
		public string Description;
		public string StoreScroll;
		public int PayBonus;
		public int Duration;

		public bool Finished;

		public Func<bool> StartChecker;
		public Func<Item, bool> FinishChecker;
	}

	public enum PromoActionType
	{
		Clover,
		FirstPayment1,
		FirstPayment2
	}
}
