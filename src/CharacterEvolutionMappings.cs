/// <summary>
/// Maps an evolution state to the Character.EvoNode flag that says whether a part shows in it.
/// </summary>
public static class CharacterEvolutionMappings
{
	public enum EvoState
	{
		Normal,
		GasMask,
		Glow,
		GreenSkin,
		Antenna,
		Nose,
		Arms,
	}

	public static bool IsActive(Character.EvoNode node, EvoState state)
	{
		switch (state)
		{
		case EvoState.GasMask:
			return node.ActiveOnGasMask;
		case EvoState.Glow:
			return node.ActiveOnGlow;
		case EvoState.GreenSkin:
			return node.ActiveOnGreenSkin;
		case EvoState.Antenna:
			return node.ActiveOnAntenna;
		case EvoState.Nose:
			return node.ActiveOnNose;
		case EvoState.Arms:
			return node.ActiveOnArms;
		default:
			return node.ActiveOnNormal;
		}
	}
}
