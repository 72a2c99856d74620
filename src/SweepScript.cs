/// <summary>
/// A wandering NPC. Other NPCs that touch it read its NavMeshAgent's velocity and are pushed along.
/// </summary>
public class SweepScript : NPC
{
}
