/*
 * Four component classes (Order, Customer, OrderLine and Shipment) describe their tables through
 * static methods built on Order.Fill. Fill stamps family "Sample", the table name, the common id
 * and one primary key, then appends the columns. Each column maps a database name to a property of
 * the same component. A foreign-key column names its target as "Sample." plus the table name
 * another class fills in, so these strings must agree across classes. Order reaches its lines as a
 * child collection, "Lines" to "OrderLines", while OrderLine and Shipment point back to
 * Sample.Orders.
 */
using System;
using DescriptionAttribute = System.ComponentModel.DescriptionAttribute;
using Welririx.Core;
using Welririx.Core.Attributes;
using Welririx.Core.Business;
using Welririx.Core.Data;

// The example's sample business components, which the sample Welririx.config names as the business
// objects of its pages: each gives the bind editor its schema table, its foreign-key relations and
// the tables of its child collections.
namespace Sample
{
	/// <summary>
	/// Shipment.Order is declared with this type, so through it only Lines is reachable among the
	/// order's own properties.
	/// </summary>
	[Description("An order as a shipment sees it.")]
	public interface IOrder : IComponent
	{
		[Description("The order's lines.")]
		OrderLineCollection Lines { get; }
	}

	[Description("An order placed by a customer.")]
	public class Order : Component, IOrder
	{
		/// <summary>
		/// Customer and Lines start non-null on every new order; Lines has a private setter, so
		/// only this constructor assigns it.
		/// </summary>
		public Order() { Customer = new Customer(); Lines = new OrderLineCollection(); }

		[Description("The order number.")]
		public int Id { get; set; }
		[Description("The customer who placed the order.")]
		public Customer Customer { get; set; }
		[Description("The order's lines.")]
		public OrderLineCollection Lines { get; private set; }
		[Description("When the order was placed.")]
		public DateTime Placed { get; set; }
		[Description("Whether the order has shipped.")]
		public bool Shipped { get; set; }
		[Description("The order's own reference.")]
		public string Reference { get; set; }
		/// <summary>
		/// This property has no column in GetSchemaTable and no Description, unlike the other
		/// properties.
		/// </summary>
		[ClientVisibility(ClientVisibility.VisibilityLevel.Invisible)]
		public string InternalNote { get; set; }

		[Description("The number of lines.")]
		public int LineCount() { return 0; }

		public static void GetSchemaTable(SchemaTable table)
		{
			Fill(table, "Orders", "Order", "ORDER_ID",
				new SchemaColumn("ORDER_ID", "Id", "int", null),
				new SchemaColumn("CUSTOMER_ID", "Customer", "int", "Sample.Customers"),
				new SchemaColumn("PLACED", "Placed", "datetime", null),
				new SchemaColumn("SHIPPED", "Shipped", "bit", null),
				new SchemaColumn("REFERENCE", "Reference", "varchar", null));
		}

		/// <summary>
		/// The pool is keyed by the column name, and the target repeats that column's FKey in
		/// GetSchemaTable, so change both together.
		/// </summary>
		public static Result GetFKRelationships(RelationPool pool)
		{
			pool.Add("CUSTOMER_ID", new CRelation("Sample.Customers"));
			return Result.Success;
		}

		/// <summary>
		/// The comparison uses ==, so only the exact "Lines" matches; the result equals the Name
		/// that OrderLine.GetSchemaTable sets.
		/// </summary>
		public static string GetTableNameOfChildCollection(string property)
		{
			return property == "Lines" ? "OrderLines" : null;
		}

		/// <summary>
		/// Fill adds to the table it is given rather than creating one, and column order follows
		/// the argument order.
		/// </summary>
		internal static void Fill(SchemaTable table, string name, string commonId, string primaryKey, params SchemaColumn[] columns)
		{
			table.ProductFamily = "Sample";
			table.Name = name;
			table.CommonID = commonId;
			table.PrimaryKeyColl.Add(primaryKey);
			foreach (SchemaColumn column in columns)
				table.Columns.Add(column);
		}
	}

	[Description("A customer.")]
	public class Customer : Component
	{
		[Description("The customer number.")]
		public int Id { get; set; }
		[Description("The customer's name.")]
		public string Name { get; set; }
		[Description("Whether the customer may order.")]
		public bool Active { get; set; }
		[Description("The customer's credit limit.")]
		public decimal CreditLimit { get; set; }

		public static void GetSchemaTable(SchemaTable table)
		{
			Order.Fill(table, "Customers", "Customer", "CUSTOMER_ID",
				new SchemaColumn("CUSTOMER_ID", "Id", "int", null),
				new SchemaColumn("NAME", "Name", "varchar", null),
				new SchemaColumn("ACTIVE", "Active", "bit", null),
				new SchemaColumn("CREDIT_LIMIT", "CreditLimit", "decimal", null));
		}

		/// <summary>
		/// Customers have no foreign keys, so the pool is left empty.
		/// </summary>
		public static Result GetFKRelationships(RelationPool pool) { return Result.Success; }

		public static string GetTableNameOfChildCollection(string property) { return null; }
	}

	[Description("A line of an order.")]
	public class OrderLine : Component
	{
		[Description("The line number.")]
		public int Id { get; set; }
		[Description("The order of the line.")]
		public Order Order { get; set; }
		[Description("The product ordered.")]
		public string Product { get; set; }
		[Description("How many were ordered.")]
		public int Quantity { get; set; }

		public static void GetSchemaTable(SchemaTable table)
		{
			Order.Fill(table, "OrderLines", "OrderLine", "LINE_ID",
				new SchemaColumn("LINE_ID", "Id", "int", null),
				new SchemaColumn("ORDER_ID", "Order", "int", "Sample.Orders"),
				new SchemaColumn("PRODUCT", "Product", "varchar", null),
				new SchemaColumn("QUANTITY", "Quantity", "int", null));
		}

		public static Result GetFKRelationships(RelationPool pool)
		{
			pool.Add("ORDER_ID", new CRelation("Sample.Orders"));
			return Result.Success;
		}

		public static string GetTableNameOfChildCollection(string property) { return null; }
	}

	[Description("The lines of an order.")]
	public class OrderLineCollection : ComponentCollection
	{
		/// <summary>
		/// Each call gives a new line whose Order is null.
		/// </summary>
		public override IComponent NewChild() { return new OrderLine(); }

		[Description("The order that holds the lines.")]
		public Order Parent { get; set; }

		/// <summary>
		/// The collection has no GetSchemaTable of its own and reports its children's ORDER_ID
		/// relation.
		/// </summary>
		public static Result GetFKRelationships(RelationPool pool) { return OrderLine.GetFKRelationships(pool); }
	}

	[Description("A shipment of an order, added to the orders page by a page extension.")]
	public class Shipment : Component
	{
		public Shipment() { Order = new Order(); }

		[Description("The shipment number.")]
		public int Id { get; set; }
		[Description("The order shipped.")]
		public IOrder Order { get; set; }
		[Description("Who carries the shipment.")]
		public string Carrier { get; set; }

		public static void GetSchemaTable(SchemaTable table)
		{
			// The call is qualified because, inside Shipment, the name Order binds to the IOrder
			// property, which has no Fill.
			Sample.Order.Fill(table, "Shipments", "Shipment", "SHIPMENT_ID",
				new SchemaColumn("SHIPMENT_ID", "Id", "int", null),
				new SchemaColumn("ORDER_ID", "Order", "int", "Sample.Orders"),
				new SchemaColumn("CARRIER", "Carrier", "varchar", null));
		}

		public static Result GetFKRelationships(RelationPool pool)
		{
			pool.Add("ORDER_ID", new CRelation("Sample.Orders"));
			return Result.Success;
		}

		public static string GetTableNameOfChildCollection(string property) { return null; }
	}
}
