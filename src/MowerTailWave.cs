/*
 * Tracks one impulse travelling along the tail. Start sets its direction, size, speed and decay
 * rate and resets the position to 0. Each Update then moves it by speed times dt and shrinks the
 * size linearly, never below zero.
 */
using UnityEngine;

public class MowerTailWave
{

    private Vector3 _impulseDir = Vector3.zero;
    private float _impulseMag = 0.0f;
    private float _prevPos = 0.0f;
    private float _pos = 0.0f;
    private float _speed = 0.0f;
    private float _decayRate = 0.0f;

    public float Size
    {
        get { return _impulseMag; }
    }

    public float Position
    {
        get { return _pos; }
    }

    public Vector3 Impulse
    {
        get { return _impulseMag * _impulseDir; }
    }

    public void Start(Vector3 impulse, float speed, float decayRate)
    {
        _impulseDir = impulse.normalized;
        _impulseMag = impulse.magnitude;
        _speed = speed;
        _decayRate = decayRate;

        _prevPos = _pos = 0.0f;
    }

    /// <summary>
    /// Speed 5 and dt 0.1 move the position from 0 to 0.5; a size of 2 with decay 4 becomes 1.6.
    /// </summary>
    public void Update(float dt)
    {
        _prevPos = _pos;
        _pos += _speed * dt;

        _impulseMag -= _decayRate * dt;
        if (_impulseMag < 0.0f)
            _impulseMag = 0.0f;
    }

}
