/*
 * Steps through a list of task delegates, one per Update, with an optional start action before
 * them and an optional final action after. The first Update after construction or Reset only runs
 * the start action. Each later Update calls the current task and advances when it returns true,
 * and passing the last task marks the run completed. A caller polls IsCompleted with its current
 * condition codes, which reports a finished run or ends the run early on a matching interrupt, and
 * resets the schedule either way.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

namespace Framework.AI.ValveAI
{
    public class Schedule
    {
        public delegate bool Task();

        private string _name;
        private Conditions _interrupts;

        private List<Task> _tasks;
        private Action _startTask;
        private Action _finalTask;

        private bool _startCalled;
        private int _currentTask;
        private bool _isCompleted;

        private float _elapsedTime;

        public Schedule(string name = "")
        {
            _name = name;
            _tasks = new List<Task>();
            _interrupts = new Conditions();
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public float ElapsedTime { get { return _elapsedTime; } }

        public void AddInterrupt(int interrupt)
        {
            _interrupts.Add(interrupt);
        }

        public void AddFewInterrupts(params int[] interrupts)
        {
            for (int i = 0; i < interrupts.Length; i++)
            {
                _interrupts.Add(interrupts[i]);
            }
        }

        public void AddStartTask(Action task)
        {
            _startTask = task;
        }

        public void AddFinalTask(Action task)
        {
            _finalTask = task;
        }

        public void AddTask(Task task)
        {
            _tasks.Add(task);
        }

        public void AddFewTasks(params Task[] tasks)
        {
            for (int i = 0; i < tasks.Length; i++)
            {
                _tasks.Add(tasks[i]);
            }
        }

        /// <summary>
        /// With two tasks, frame 1 runs the start action. Frame 2 calls task 0 and moves to index 1
        /// if it returns true. Frame 3 does the same for task 1, the index reaches 2, which equals
        /// Count, and the final action runs in that same frame.
        /// </summary>
        public void Update() {
            if (_isCompleted) {
                return;
            }

            _elapsedTime += Time.deltaTime;

            if (!_startCalled) {
                _startCalled = true;

                if (_startTask != null) {
                    _startTask();
                }
            } else {
                // At least one task must be added before the second Update, because the index is
                // read without a range check.
                if (_tasks[_currentTask]()) {
                    _currentTask++;
                }

                if (_currentTask == _tasks.Count) {
                    _currentTask = 0;
                    _isCompleted = true;
                    if (_finalTask != null) {
                        _finalTask();
                    }
                } 
            }
        }

        /// <summary>
        /// Leaves the schedule completed but keeps the elapsed time, so Update stays idle until the
        /// next IsCompleted or Reset call.
        /// </summary>
        public void Stop()
        {
            if (_finalTask != null)
            {
                _finalTask();
            }
            _currentTask = 0;
            _isCompleted = true;
            _startCalled = false;
        }
        public void Reset() {
            _elapsedTime = 0f;
            _currentTask = 0;
            _isCompleted = false;
            _startCalled = false;
        }

        /// <summary>
        /// With interrupts {3, 7} and conditions {1, 7}, the pair 7 and 7 matches, so the final
        /// action runs, the schedule resets and true is returned. A run that already finished
        /// returns true without running the final action again.
        /// </summary>
        public bool IsCompleted(Conditions conditions)
        {
            if (_isCompleted)
            {
                Reset();

                return true;
            }
            else
            {
                for (int i = 0; i < conditions.Count; i++)
                {
                    int c1 = conditions[i];
                    for (int j = 0; j < _interrupts.Count; j++)
                    {
                        int c2 = _interrupts[j];

                        if (c1 == c2)
                        {
                            if (_finalTask != null)
                            {
                                _finalTask();
                            }
                            Reset();
                            return true;
                        }
                    }
                }
                return false;
            }
        }
    }
}
