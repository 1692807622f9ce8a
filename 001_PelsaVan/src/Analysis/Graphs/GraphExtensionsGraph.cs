/*
 * Builds Graph instances from three kinds of input: separate node and edge records, node records
 * that list their neighbours by name, and a randomly filled square matrix. Each method turns its
 * input into Node.Scheme and Edge.Scheme sequences and passes them to Graph<,>.BuildGraph. Edges
 * point to nodes by name, so the names an edge gives for its ends must match the names produced
 * for the nodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelsaVan.Analysis.Graphs
{
	public static partial class Graph
	{
		public static Graph<TNodeData, TEdgeData> FromRecords<TNodeData, TEdgeData>(IEnumerable<TNodeData> nodes, IEnumerable<TEdgeData> edges, Func<TEdgeData, string> headNodeNameSelector, Func<TEdgeData, string> tailNodeNameSelector, Func<TNodeData, string> nodeNameSelector, Func<TEdgeData, string> edgeNameSelector = null)
		{
			// When no edge name selector is given, each edge is named by MakeEdgeName applied to
			// its head and tail node names.
			if (edgeNameSelector == null) edgeNameSelector = edge => MakeEdgeName(headNodeNameSelector(edge), tailNodeNameSelector(edge));

			return Graph<TNodeData, TEdgeData>.BuildGraph
			(
				nodeRecords: nodes
					.Select(v => new Graph<TNodeData, TEdgeData>.Node.Scheme(nodeNameSelector(v), v)),
				edgeRecords: edges
					.Select<TEdgeData, Graph<TNodeData, TEdgeData>.Edge.Scheme>(v => new Graph<TNodeData, TEdgeData>.Edge.Scheme(edgeNameSelector(v), v, headNodeNameSelector(v), tailNodeNameSelector(v)))
			);
		}

		public static Graph<TNodeData, TNodeData> FromRecordsWithSelfAssoc<TNodeData>(IEnumerable<TNodeData> nodes, Func<TNodeData, string> nodeNameSelector, Func<TNodeData, IEnumerable<string>> nextNodeSelector, Func<TNodeData, IEnumerable<string>> prevNodeSelector, Func<string, string, string> edgeNameSelector = null)
		{
			if (edgeNameSelector == null) edgeNameSelector = MakeEdgeName;

			// ToDictionary throws if two nodes produce the same name, so node names must be
			// unique.
			var node_data = nodes.ToDictionary(nodeNameSelector);

			// Each node yields (node, next) pairs for its successors and (prev, node) pairs for
			// its predecessors, so a link declared from both ends appears twice.
			var edges = node_data.SelectMany(node => nextNodeSelector(node.Value).Select(next => TypeInference.KeyValuePair(node.Key, next)).Concat(prevNodeSelector(node.Value).Select(prev => TypeInference.KeyValuePair(prev, node.Key))));

			// Grouping by edge name keeps only the first pair per name: if A lists B as next and B
			// lists A as prev, one A-B edge remains.
			var pairs = edges.GroupBy(pair => edgeNameSelector(pair.Key, pair.Value)).Select(g => g.First());

			return Graph<TNodeData, TNodeData>.BuildGraph(
				nodeRecords: node_data.Select(n => new Graph<TNodeData, TNodeData>.Node.Scheme(n.Key, n.Value)),
				edgeRecords: pairs.ToDictionary(pair => edgeNameSelector(pair.Key, pair.Value)).Select(p => new Graph<TNodeData, TNodeData>.Edge.Scheme(p.Key, default(TNodeData), p.Value.Key, p.Value.Value))
			);
		}

		public static Graph<T, T> FromMatrix<T>(int tensor_dimention, PelsaVan.ComponentModel.IOPInfoProvider<T> info, Func<string, int, string> nodeNameSelector = null, Func<T, bool> validValue = null)
		{
			if (nodeNameSelector == null) nodeNameSelector = (name, i) => name + "#" + i;
			// By default an entry counts as an edge unless info.MayEquals reports it equal to
			// zero; zero is read once and captured.
			if (validValue == null) { var _zero = info.zero; validValue = v => !info.MayEquals(v, _zero); };

			var matrix = new T[tensor_dimention, tensor_dimention];
			info.Random(matrix, 0.5);

			var node_names = new string[tensor_dimention];
			// Diagonal entries become node data, and the index suffix keeps names distinct even
			// when diagonal values repeat, e.g. "0#0" and "0#1".
			for (int i = 0; i < tensor_dimention; i++) node_names[i] = nodeNameSelector(matrix[i, i].ToString(), i);

			return Graph<T, T>.BuildGraph(
				nodeRecords: node_names.Select((name, i) => new Graph<T, T>.Node.Scheme(name, matrix[i, i])),
				edgeRecords: node_names.SelectMany((name_i, i) => Enumerable.Range(0, tensor_dimention).Where(j => j != i && validValue(matrix[i, j])).Select(j => new Graph<T, T>.Edge.Scheme(name_i + "->" + node_names[j], matrix[i, j], name_i, node_names[j])))
			);
		}
	}
}
