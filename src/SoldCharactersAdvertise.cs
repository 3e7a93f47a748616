/*
 * Shows a notification count equal to the number of sold and expired characters, and refreshes it
 * on every sales change the character manager reports while this component is enabled and active.
 */
using UnityEngine;

public class SoldCharactersAdvertise : Notifications {

	protected override void OnStart() {
		Singleton<CharacterManager>.Instance.OnSalesChanges += OnSaleChanges;
	}

	void OnDestroy(){
		if( Singleton<CharacterManager>.Instance != null)
			Singleton<CharacterManager>.Instance.OnSalesChanges -= OnSaleChanges;
	}
	int _GetSalesCount(){
		return Singleton<CharacterManager>.Instance.Sales.SoldAndExpiredCount();
	}
	protected override int ActivateNote(){
		return _GetSalesCount();
	}

	void OnSaleChanges(){
		if( enabled && gameObject.activeSelf ){
			RefreshNote();
		}
	}
}
