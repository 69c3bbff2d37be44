/*
 * An asset that pairs one player spec with its icon, detail sprite, start node id and talent tree
 * view prefab.
 */
using UnityEngine;

public class PlayerSpecSO : ScriptableObject
{
    public PlayerSpec playerSpec;
    public Sprite SpecIcon;
    public Sprite SpecDetail;
    public int StartNodeId;
    public GameObject SpecTalentTreeView;
}
