/*
 * Defines IntPair, a mutable value pair of integers, and TextureCoordItem, a class holding a
 * source position, a source size, a target position and an active flag, each readable and writable
 * through a property. IntPair is a struct, so a property returns a copy, and changing x on that
 * copy leaves the stored value unchanged.
 */
using UnityEngine;

public struct IntPair{
    public int x;
    public int y;
    public IntPair(int x, int y){
        this.x = x;
        this.y = y;
    }
}

public class TextureCoordItem {
    private IntPair _sourcePos;
    private IntPair _sourceDim;
    private IntPair _targetPos;
    private bool _isActive;

    public TextureCoordItem(IntPair sourcePos, IntPair sourceDim, IntPair targetPos, bool isActive) {
        _sourcePos = sourcePos;
        _sourceDim = sourceDim;
        _targetPos = targetPos;
        _isActive = isActive;
    }

    public IntPair SourcePos {
        get { return _sourcePos; }
        set { _sourcePos = value; }
    }

    public IntPair SourceDim {
        get { return _sourceDim; }
        set { _sourceDim = value; }
    }

    public IntPair TargetPos {
        get { return _targetPos; }
        set { _targetPos = value; }
    }   

    public bool IsActive {
        get { return _isActive; }
        set { _isActive = value; }
    }
}
