/*
 * Visual-tree and child-collection helpers for WPF. They walk up to the nearest ancestor of a type
 * and search down breadth-first for the first descendant of a type. They also give LINQ-like
 * search, count and remove operations over a UIElementCollection filtered by type and predicate,
 * and a TextBlock helper that shows one substituted value in bold.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ToolboxCommon {
    public static class UIElementExtensions {
        public static TSource findParent<TSource>( this UIElement child ) where TSource : UIElement {
            if( child == null )
                return default( TSource );

            // The child itself is not checked, only its ancestors, walking up through
            // VisualTreeHelper to the root; no match gives null.
            DependencyObject parent = VisualTreeHelper.GetParent( child );
            while( parent != null ) {
                TSource p = parent as TSource;
                if( p != null )
                    return p;
                else
                    parent = VisualTreeHelper.GetParent( parent );
            }

            return default( TSource );
        }

        public static TSource findFirstChild<TSource>( this UIElement root, bool recursive = false ) where TSource : UIElement {
            if( root == null )
                return default( TSource );

            // Breadth-first: all children at one level are checked before any grandchild, so the
            // returned element is one of the shallowest matches.
            Queue<DependencyObject> queue = new Queue<DependencyObject>();
            queue.Enqueue( root );

            while( queue.Count > 0 ) {
                var parent = queue.Dequeue();
                // Without recursive, only the root's direct children are examined, since nothing
                // else is enqueued.
                for( int i = 0, count = VisualTreeHelper.GetChildrenCount( parent ); i < count; i++ ) {
                    var child = VisualTreeHelper.GetChild( parent, i );

                    TSource source = child as TSource;
                    if( source != null )
                        return source;

                    // Children with no children of their own are never queued, since they cannot
                    // contain a match.
                    if( recursive && VisualTreeHelper.GetChildrenCount( child ) > 0 )
                        queue.Enqueue( child );
                }
            }

            return default( TSource );
        }

        public static TSource FirstOrDefault<TSource>( this UIElementCollection source, Func<TSource, bool> predicate = null ) where TSource : UIElement {
            // Elements that are not TSource are skipped, and a null predicate accepts every
            // TSource.
            foreach( var element in source ) {
                TSource res = element as TSource;
                if( res != null && ( predicate == null || predicate( res ) ) ) {
                    return res;
                }
            }

            return default( TSource );
        }

        public static int IndexOf<TSource>( this UIElementCollection source, Func<TSource, bool> predicate = null ) where TSource : UIElement {
            // The index is the position in the whole collection, so elements of other types are
            // counted as well.
            for( int i = 0; i < source.Count; i++ ) {
                TSource res = source[i] as TSource;
                if( res != null && ( predicate == null || predicate( res ) ) ) {
                    return i;
                }
            }

            return -1;
        }

        public static int IndexOf<TSource>( this UIElementCollection source, TSource item ) where TSource : UIElement {
            // Compares by reference, so it finds this exact instance.
            return source.IndexOf<TSource>( x => x == item );
        }

        public static int Count<TSource>( this UIElementCollection source, Func<TSource, bool> predicate = null ) where TSource : UIElement {
            int cnt = 0;
            foreach( var element in source ) {
                TSource res = element as TSource;
                if( res != null && ( predicate == null || predicate( res ) ) ) {
                    cnt++;
                }
            }

            return cnt;
        }

        public static void Remove<TSource>( this UIElementCollection source, Func<TSource, bool> predicate ) where TSource : class {
            int i = 0;
            // The index advances only when nothing is removed, because RemoveAt shifts the next
            // element into slot i.
            while( i < source.Count ) {
                TSource element = source[i] as TSource;
                if( element != null && predicate( element ) ) {
                    source.RemoveAt( i );
                }
                else {
                    i++;
                }
            }
        }

        /// <summary>
        /// Shows text in the block with the placeholder replaced by value in bold.
        /// </summary>
        public static void ReplacePlaceholderWithBoldFormat( this TextBlock block, string text, string value, string placeholder ) {
            block.Inlines.Clear();
            // The ordinal search finds only the first occurrence; later occurrences of the
            // placeholder stay as plain text. Text "Delete {0} files?" with value "3" and
            // placeholder "{0}" gives the runs "Delete ", bold "3" and " files?".
            int index = text.IndexOf( placeholder, StringComparison.Ordinal );
            // Without the placeholder the text is shown unchanged and value is not used.
            if( index < 0 ) {
                block.Inlines.Add( new System.Windows.Documents.Run( text ) );
                return;
            }
            block.Inlines.Add( new System.Windows.Documents.Run( text.Substring( 0, index ) ) );
            block.Inlines.Add( new System.Windows.Documents.Bold( new System.Windows.Documents.Run( value ) ) );
            block.Inlines.Add( new System.Windows.Documents.Run( text.Substring( index + placeholder.Length ) ) );
        }
    }
}
