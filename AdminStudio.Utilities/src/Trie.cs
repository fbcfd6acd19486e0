/*
 * Trie of phrases: Insert adds one node per character, shares existing prefixes and ends each
 * phrase with a '$' child. Search scans text for a stored phrase and returns its PhraseId. Search
 * lowercases the text, so only phrases inserted in lowercase can match.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AdminStudio.Utilities
{
	public class Node
	{
		public char Value { get; set; }
		public List<Node> Children { get; set; }
		public Node Parent { get; set; }
		public int Depth { get; set; }
		/// <summary>
		/// Shared prefix nodes keep the PhraseId of the phrase that created them first.
		/// </summary>
		public string PhraseId { get; set; }

		public Node( char value, int depth, Node parent, string phraseId )
		{
			Value = value;
			Children = new List<Node>();
			this.Depth = depth;
			this.Parent = parent;
			this.PhraseId = phraseId;
		}

		public Node FindChildNode( char c )
		{
			foreach ( var child in Children )
			{
				if ( child.Value == c )
					return child;
			}
			return null;
		}
	}

	public class Trie
	{
		private readonly Node _root;

		public Trie()
		{
			_root = new Node( '^', 0, null, null );
		}

		/// <summary>
		/// Returns the deepest node matching the leading characters of s, or the root when the
		/// first character is not a child.
		/// </summary>
		public Node Prefix( string s )
		{
			var current = _root;
			var last = _root;
			
			for ( var i = 0; i < s.Length; i++ )
			{
				var c = s[i];
				current = current.FindChildNode( c);
				if ( current == null )
					break;
				last = current;
			}
			return last;
		}

		public string Search( string words )
		{
			Node node = _root;

			for ( int i = 0; i < words.Length; i++ )
			{
				Node target = node.Children.Where( x => x.Value.Equals( Char.ToLower( words[i] ) ) ).FirstOrDefault();

				if ( target != null )
				{
					node = target;
					// A match is reported only where '$' is the sole child, so a phrase that is
					// also the prefix of a longer stored phrase is not returned here.
					if ( ( target.Children.Count == 1 ) && ( target.Children[0].Value == '$' ) )
					{
						return target.PhraseId;
					}
				}
				else
				{
					if ( node == _root )
					{
						// A mismatch at the root just moves on to the next character of the text.
						continue;
					}
					else
					{
						// After a mismatch the walk restarts from the root at the character after
						// the one where the failed partial match began.
						i -= node.Depth;
						node = _root;
					}
				}
			}
			return null;
		}

		public void Insert( string s, string phraseId )
		{
			var parent = Prefix( s );
			// Node depth equals the count of characters matched, so the loop starts after the
			// shared prefix; with "cat" stored, Insert("car") finds the 'a' node at depth 2 and
			// adds only 'r' at depth 3.
			for ( var i = parent.Depth; i < s.Length; i++ )
			{
				var node = new Node( s[i], parent.Depth + 1, parent, phraseId );
				parent.Children.Add( node );
				parent = node;
			}
			// A '$' end marker is appended only when the phrase was not already stored.
			if ( parent.FindChildNode( '$' ) == null )
				parent.Children.Add( new Node( '$', parent.Depth + 1, parent, phraseId ) );
		}
	}
}
