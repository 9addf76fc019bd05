// Stand-in for UnityEngine.Transform: a GameObject's place in the hierarchy (parent, children, position).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        private readonly List<Transform> _children = new List<Transform>();
        private Transform _parent;

        public Transform parent => _parent;

        /// <summary>The topmost ancestor, or this transform when it has no parent.</summary>
        public Transform root => _parent is null ? this : _parent.root;

        public int childCount => _children.Count;

        public Vector3 position { get; set; }

        public void SetParent(Transform parent)
        {
            for (Transform ancestor = parent; ancestor is not null; ancestor = ancestor._parent)
            {
                if (ReferenceEquals(ancestor, this))
                    throw new InvalidOperationException("A transform cannot become a child of itself or of its descendants.");
            }

            _parent?._children.Remove(this);
            _parent = parent;
            parent?._children.Add(this);
        }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= _children.Count)
                throw new ArgumentOutOfRangeException(nameof(index), "Transform child out of bounds");
            return _children[index];
        }

        /// <summary>True when this transform is the given one or lies beneath it.</summary>
        public bool IsChildOf(Transform parent)
        {
            if (parent is null)
                return false;
            for (Transform current = this; current is not null; current = current._parent)
            {
                if (ReferenceEquals(current, parent))
                    return true;
            }

            return false;
        }

        internal override bool CanBeDestroyed => gameObject is null || gameObject.IsDestroyed;

        /// <summary>Moves another transform's place in the hierarchy onto this one (AddComponent of a RectTransform).</summary>
        internal void TakeHierarchyOf(Transform old)
        {
            position = old.position;
            Transform oldParent = old._parent;
            if (oldParent is not null)
            {
                int index = oldParent._children.IndexOf(old);
                oldParent._children[index] = this;
                _parent = oldParent;
                old._parent = null;
            }

            foreach (Transform child in old._children)
            {
                child._parent = this;
                _children.Add(child);
            }

            old._children.Clear();
        }
    }
}
