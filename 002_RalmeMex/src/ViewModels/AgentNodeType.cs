/*
 * The three kinds of node: a department, an agent or a customer.
 */
namespace RalmeMex.ViewModels;

public enum AgentNodeType
{
    Department,
    Agent,
    Customer
}
