using UnityEngine;

namespace Framework.AI.ValveAI
{
    /// <summary>
    /// Runs one Schedule at a time: each UpdateAI rebuilds the conditions, asks for a new schedule
    /// when the current one is missing, completed or interrupted, then steps the current one.
    /// </summary>
    public class ConditionalAiController : MonoBehaviour
    {
        protected Schedule _currentSchedule;
        protected Conditions _conditions = new Conditions();

        /// <summary>
        /// Makes schedule the current one, starting from its first step.
        /// </summary>
        public void ActivateSchedule(Schedule schedule)
        {
            _currentSchedule = schedule;
            _currentSchedule.Reset();
        }

        /// <summary>
        /// Called when a new schedule is needed; picks it with ActivateSchedule.
        /// </summary>
        public virtual void SelectNewSchedule()
        {
        }

        /// <summary>
        /// Adds this step's conditions to _conditions, which is empty when this runs.
        /// </summary>
        public virtual void GenerateConditions()
        {
        }

        public void UpdateAI()
        {
            _conditions.Clear();
            GenerateConditions();

            if (_currentSchedule == null || _currentSchedule.IsCompleted(_conditions))
            {
                SelectNewSchedule();
            }

            if (_currentSchedule != null)
            {
                _currentSchedule.Update();
            }
        }
    }
}
