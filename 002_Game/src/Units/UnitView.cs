/*
 * Scene view of a unit. It exposes its AIPath for movement, drives Animator bool parameters and
 * shows a name, an action image and a progress bar. It keeps a reference to its memory pool from
 * spawn until despawn, so Despawn only works while the view is spawned.
 */
using EntityService;
using Game.Structures.UI;
using TMPro;
using UnityEngine;
using Zenject;

namespace Game.Units
{
    public class UnitView : MonoBehaviour
    {
        [SerializeField] private Pathfinding.AIPath aiPath;
        [SerializeField] private UnitActionView unitActionView;
        [SerializeField] private UnitProgressBar structureBar;
        [SerializeField] private TextMeshProUGUI nameText;

        public Pathfinding.AIPath AIPath => aiPath;

        private Animator _animator;

        private IMemoryPool _pool;

        /// <summary>
        /// Called when the pool hands out this view. The pool is stored so Despawn can return the
        /// view to it.
        /// </summary>
        public void OnSpawned(IMemoryPool pool)
        {
            _pool = pool;
        }

        public void OnDespawned()
        {
            // Clearing the reference means a second Despawn call after despawning cannot reach a
            // pool.
            _pool = null;
        }

        public void Despawn()
        {
            _pool.Despawn(this);
        }

        public void ActivateView(bool value)
        {
            gameObject.SetActive(value);
        }

        /// <summary>
        /// Must be called before PlayAnimation, because _animator stays null until this sets it.
        /// </summary>
        public void SetAnimator(Animator animator)
        {
            _animator = animator;
        }

        public void SetName(string name)
        {
            nameText.text = name;
        }

        public void SetActionImage(Sprite sprite, bool constantly) =>
            unitActionView.SetImage(sprite, constantly);

        public Vector3 GetPosition() => transform.position;

        public void SetPosition(Vector3 position) => transform.position = position;

        /// <summary>
        /// Sets the Animator bool parameter named by key, such as walk, idle, work or build.
        /// </summary>
        public void PlayAnimation(string key, bool value) => _animator.SetBool(key, value);

        public void ActivateProgressBar(bool value)
        {
            // Hiding the bar resets its fill to 0 first, so the next time it is shown it starts
            // empty.
            if (!value)
                SetProgressBarValue(0);
            structureBar.gameObject.SetActive(value);
        }

        public void SetProgressBarValue(float value) => structureBar.SetFillAmount(value);
    }
}
