using System;
using System.IO;
using UnityEngine;
using Xunit;

// The scene and the singletons are shared: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test gets the example's scene, new, and the console's output and errors.
public abstract class SceneTest
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test builds its own scene.
    /// </summary>
    protected readonly Scene _scene = new Scene();
    protected readonly StringWriter _log = new StringWriter(), _errors = new StringWriter();

    protected SceneTest()
    {
        // Console output is redirected here because the stub's Debug writes to the console; tests
        // read these writers.
        Console.SetOut(_log);
        Console.SetError(_errors);
    }

    protected EnemyMovement.EnemyState EnemyState => _scene.Enemy.CurrentState;

    protected void PlacePlayer(Vector3 position) => _scene.Player.transform.position = position;

    protected static void AssertNear(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 0.01f, $"expected {expected}, got {actual}");
}
