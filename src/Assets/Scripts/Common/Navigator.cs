/*
 * Moves a creature along a grid path from the Router: StartMove finds a path to a free cell beside
 * the target, and Tick, run each frame, updates the creature's cell and steps it toward the next
 * path cell at its speed, turning it toward the move. StopMove or reaching the last cell ends the
 * path.
 */
using System.Collections.Generic;
using UnityEngine;

public class Navigator
{
    private Creature _Owner;
    private List<CellID> _Path;
    private int _PathIndex;

    public Navigator(Creature owner)
    {
        _Owner = owner;
    }

    // Finds a path to a free cell next to the target; false when there is none or the creature is already there.
    public bool StartMove(CellID targetCell)
    {
        StopMove();
        CellID fromCell = _Owner.PositionCell;
        CellID nearCell = Router.Instance.GetNearCellAtCell(targetCell, fromCell);
        if (nearCell == fromCell)
        {
            return false;
        }

        List<CellID> path = Router.Instance.GeneratePath(fromCell, nearCell);
        if (path == null)
        {
            return false;
        }

        _Path = path;
        _PathIndex = 1; // the path starts with the cell the creature stands in
        return true;
    }

    public void Tick()
    {
        _Owner.PositionCell = Router.Instance.GetCellAtCoords(_Owner.Position);
        if (IsPathFinished())
        {
            return;
        }

        // Only horizontal distance counts; gravity is added to the move separately below.
        Vector3 move = Router.Instance.GetCoordAtCell(_Path[_PathIndex]) - _Owner.Position;
        move.y = 0f;
        float step = _Owner.GetSpeed() * Time.deltaTime;
        // A cell within this frame's step counts as reached: the whole remaining move is made and
        // the next cell becomes the target, e.g. 0.1 left at speed 5 over 0.05 s (step 0.25).
        if (move.magnitude <= step)
        {
            _PathIndex++;
        }
        else
        {
            move = move.normalized * step;
        }

        _Owner.Controller.Move(move + Physics.gravity * Time.deltaTime);
        if (!_Owner.DisableRotation && move != Vector3.zero)
        {
            Quaternion look = Quaternion.LookRotation(move);
            _Owner.transform.rotation = Quaternion.Slerp(_Owner.transform.rotation, look, Time.deltaTime * 10f);
        }
    }

    public void StopMove()
    {
        _Path = null;
    }

    public bool IsPathFinished()
    {
        return _Path == null || _PathIndex >= _Path.Count;
    }
}
