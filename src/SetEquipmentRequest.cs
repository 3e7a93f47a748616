/// <summary>
/// Mounts a visual item on a gladiator once its asset has loaded. MoveNext is false when the
/// request is finished (mounted or cancelled).
/// </summary>
public class SetEquipmentRequest
{
	public readonly VisualItem visual;

	private LoadAssetRequest request;
	private UnityEngine.GameObject target;

	public SetEquipmentRequest(VisualItem visualItem, LoadAssetRequest loadRequest, UnityEngine.GameObject targetGladiator)
	{
		visual = visualItem;
		request = loadRequest;
		target = targetGladiator;
	}

	public bool MoveNext()
	{
		if (request != null && !request.isDone)
			return true;

		if ((request == null || !request.isCancelled) && target != null)
		{
			GladiatorAvatar avatar = target.GetComponentInChildren<GladiatorAvatar>();
			if (avatar != null)
			{
				EquipmentClass equipClass = visual.item.equipmentClass;
				avatar.SetEquipment(request != null ? request.asset : null, equipClass, SingletonMonobehavior<GladiatorLoader>.Instance.GetBinForClass(equipClass), false);
			}
		}
		return false;
	}

	public void Cancel()
	{
		if (request != null)
			request.Cancel();
	}
}
