/*
 * An enemy tank that keeps BaseEnemyTank's behavior unchanged.
 */
using UnityEngine;

public class EnemyTank1 : BaseEnemyTank
{
    
}
